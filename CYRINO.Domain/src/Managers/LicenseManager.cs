/*
 * Manages this computer's license activation against a license API, tied to the user's app account
 * when a license is required. StartAsync picks a start step from the account's state, its license
 * list and the stored license. ActivateAsync activates a key the user enters, and RevalidateAsync
 * and DeactivateAsync check or remove the stored activation. Each of these flows holds _gate for
 * its whole run. _lock only guards the cached entity that Load reads once from the repository and
 * Store replaces. After any change, Publish recomputes Status and raises StatusChanged.
 */
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.License;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class LicenseManager : ILicenseManager
{
    private ILicenseApiClient _licenseApiClient;
    private ILicenseRepository _licenseRepository;
    private IAppAccountManager _appAccountManager;
    private IAppUpdater _appUpdater;
    private TimeProvider _timeProvider;
    private ILogger<LicenseManager> _logger;

    /// <summary>
    /// Serializes the async flows so two of them never interleave API calls and stores. It is
    /// awaited, so it can span network calls. _lock is a short synchronous lock around _license and
    /// _loaded only, which lets Status read the cache without taking _gate.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private readonly Lock _lock = new();

    /// <summary>
    /// Cached license. When _loaded is true, null means nothing is stored. When _loaded is false,
    /// the repository hasn't been read yet.
    /// </summary>
    private LicenseEntity? _license;
    private bool _loaded;
    /// <summary>
    /// Volatile because IsStarted reads it without a lock. It is set only after a granted check or
    /// activation, and no code here sets it back to false, not even DeactivateAsync.
    /// </summary>
    private volatile bool _started;

    public LicenseManager(
        ILicenseApiClient licenseApiClient,
        ILicenseRepository licenseRepository,
        IAppAccountManager appAccountManager,
        IAppUpdater appUpdater,
        TimeProvider timeProvider,
        ILogger<LicenseManager> logger)
    {
        _licenseApiClient = licenseApiClient;
        _licenseRepository = licenseRepository;
        _appAccountManager = appAccountManager;
        _appUpdater = appUpdater;
        _timeProvider = timeProvider;
        _logger = logger;

        // Computed once per instance from the running version and environment variables. When
        // false, StartAsync returns Ready at once, ActivateAsync skips the account's key check,
        // and an activation doesn't set _started.
        IsRequired = !UpdateHelpers.IsDevVersion(_appUpdater.CurrentVersion) && !E2eHelpers.SkipsLicenseGate(Environment.GetEnvironmentVariable);
    }

    public bool IsRequired { get; }

    public bool IsStarted => _started;

    /// <summary>
    /// Recomputed on every read from the cached license and the current time. The first read loads
    /// the license from the repository.
    /// </summary>
    public LicenseStatusDto Status => LicenseHelpers.ToStatus(Load(), _timeProvider.GetUtcNow());

    public event Action<LicenseStatusDto>? StatusChanged;

    /* === START ACTIONS === */

    public async Task<LicenseStartResultDto> StartAsync(CancellationToken cancellationToken = default)
    {
        // These early exits run before _gate is taken, so they never wait behind another flow.
        if (!IsRequired)
        {
            return new LicenseStartResultDto { Step = LicenseStartStep.Ready, Status = Status };
        }

        if (!_licenseApiClient.IsConfigured)
        {
            return new LicenseStartResultDto { Step = LicenseStartStep.Failed, Message = LicenseValidationCodes.ActivationServerNotConfigured.GetValidationMessage(), Status = Status };
        }

        // With no signed-in user, a reachability probe decides between asking for a log-in and
        // reporting that the service is unreachable.
        if (_appAccountManager.GetUsername() is null)
        {
            bool reachable = await _appAccountManager.IsReachableAsync(cancellationToken);

            _logger.LogInformation("Start: not logged in to an account ({Reachable})", reachable ? "the accounts service answers" : "offline");

            return new LicenseStartResultDto { Step = reachable ? LicenseStartStep.LogIn : LicenseStartStep.Unreachable, Status = Status };
        }

        // Taken before the try, so a cancellation while waiting throws without reaching the
        // finally and its Release.
        await _gate.WaitAsync(cancellationToken);
        using CancellationTokenSource earlyCancel = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        Task<LicenseApiResponseDto>? earlyValidation = null;

        try
        {
            var stored = Load();
            var earlyAt = _timeProvider.GetUtcNow();

            // The stored activation's validation starts alongside the account's license listing to
            // save a round trip. It uses a linked token so the finally can cancel it when the flow
            // never awaits it.
            earlyValidation = LicenseHelpers.HasActivation(stored) ? _licenseApiClient.ValidateAsync(new LicenseKeyRequestDto { Key = stored.Key!, ActivationId = stored.ActivationId }, earlyCancel.Token) : null;

            var accountLicenses = await _appAccountManager.GetLicensesAsync(cancellationToken);
            
            // A log-in requirement takes precedence over the unreachable flag when both are set.
            if (accountLicenses.NeedsLogIn || accountLicenses.IsUnreachable)
            {
                _logger.LogInformation("Start: {Reason}", accountLicenses.NeedsLogIn ? "the account's session ended" : "offline");
                return new LicenseStartResultDto { Step = accountLicenses.NeedsLogIn ? LicenseStartStep.LogIn : LicenseStartStep.Unreachable, Message = accountLicenses.Error, Status = Status };
            }

            var username = _appAccountManager.GetUsername()!;
            AccountLicenseDto? selected;

            // Licenses is null when the listing failed for another reason. The stored key is used
            // only if it belongs to this same username; otherwise the user is offered key entry.
            if (accountLicenses.Licenses is null)
            {
                if (!LicenseHelpers.BelongsTo(stored, username))
                {
                    _logger.LogWarning("Start: the account's licenses couldn't be listed: {Error}", accountLicenses.Error);

                    return new LicenseStartResultDto { Step = LicenseStartStep.Failed, Message = accountLicenses.Error, Email = username, CanEnterKey = true, Status = Status };
                }

                _logger.LogWarning("Start: the account's licenses couldn't be listed ({Error}); checking the stored key", accountLicenses.Error);

                // Builds the selection from the stored license so that the same-key branch below
                // revalidates it.
                selected = new AccountLicenseDto
                {
                    Id = stored!.LicenseKeyId ?? string.Empty,
                    Key = stored.Key!,
                    IsBeta = stored.IsBeta
                };
            }
            else
            {
                selected = AppAccountHelpers.SelectLicense(accountLicenses.Licenses);
            }

            if (selected is null)
            {
                _logger.LogInformation("Start: the account has no license");

                return new LicenseStartResultDto { Step = LicenseStartStep.NoLicense, Message = LicenseValidationCodes.AccountHasNoLicense.GetValidationMessage(username), Email = username, CanEnterKey = true, Status = Status };
            }

            // For the same key, the early validation is reused, or a fresh one is made if none was
            // started. The result is applied with earlyAt, the time before that validation began.
            if (LicenseHelpers.HasActivation(stored) && LicenseHelpers.IsSameKey(stored.Key, selected.Key))
            {
                var now = earlyAt;
                var check = LicenseHelpers.ParseValidation(await (earlyValidation ?? _licenseApiClient.ValidateAsync(new LicenseKeyRequestDto { Key = stored.Key!, ActivationId = stored.ActivationId }, cancellationToken)), now);

                // NotActivated means the server no longer knows this activation, so the code falls
                // through to a new activation. Any other outcome, including a refusal, is applied
                // and stored together with the account's beta flag, key id and username.
                if (check.Outcome != LicenseCheckOutcome.NotActivated)
                {
                    LicenseHelpers.ApplyCheck(stored, check, now);
                    stored.IsBeta = selected.IsBeta;
                    stored.LicenseKeyId = string.IsNullOrWhiteSpace(selected.Id) ? null : selected.Id;
                    stored.AccountUsername = username;
                    Store(stored);

                    if (check.Outcome == LicenseCheckOutcome.Granted)
                    {
                        _started = true;
                    }

                    var status = Publish();

                    _logger.LogInformation("Start: the account's key validated: {Outcome}", check.Outcome);

                    if (check.Outcome == LicenseCheckOutcome.Granted)
                    {
                        return new LicenseStartResultDto { Step = LicenseStartStep.Ready, Email = username, Status = status };
                    }

                    // A non-definitive outcome, such as no answer, maps to Unreachable without key
                    // entry. A definitive refusal maps to Failed with key entry offered.
                    if (!LicenseHelpers.IsDefinitive(check.Outcome))
                    {
                        return new LicenseStartResultDto { Step = LicenseStartStep.Unreachable, Message = LicenseValidationCodes.NotValidated.GetValidationMessage(check.Detail ?? "no answer"), Email = username, Status = status };
                    }
                    return new LicenseStartResultDto { Step = LicenseStartStep.Failed, Message = LicenseHelpers.GetActivationError(check), Email = username, CanEnterKey = true, Status = status };
                }
                _logger.LogInformation("Start: this computer's activation is gone; activating the account's key again");
            }
            else
            {
                _logger.LogInformation("Start: the account has {Kind} key; activating it", LicenseHelpers.HasActivation(stored) ? "another" : "a");
            }

            // Reached when there is no stored activation, when the stored key differs from the
            // account's key, or when the server lost the activation.
            var activation = await ActivateUnderGateAsync(selected.Key, selected.IsBeta, string.IsNullOrWhiteSpace(selected.Id) ? null : selected.Id, username, cancellationToken);

            return new LicenseStartResultDto
            {
                Step = activation.IsActivated ? LicenseStartStep.Ready : activation.IsUnreachable ? LicenseStartStep.Unreachable : LicenseStartStep.Failed,
                Message = activation.Error,
                Email = username,
                IsActivationLimitReached = activation.IsActivationLimitReached,
                Status = activation.Status,
            };
        }
        finally
        {
            // Cancels an early validation that is still pending. The OnlyOnFaulted continuation
            // reads its exception so a fault is never left unobserved. Only then is the gate
            // released.
            earlyCancel.Cancel();
            earlyValidation?.ContinueWith(x => x.Exception, CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
            _gate.Release();
        }
    }

    /* === ACTIVATION === */

    public async Task<LicenseActivationResultDto> ActivateAsync(ActivateLicenseRequest request, CancellationToken cancellationToken = default)
    {
        request.Validate();

        if (!_licenseApiClient.IsConfigured)
        {
            return new LicenseActivationResultDto { Error = LicenseValidationCodes.ActivationServerNotConfigured.GetValidationMessage(), Status = Status };
        }

        var key = LicenseHelpers.NormalizeKey(request.Key);
        string? username = null;

        // The account must accept the key before anything is activated. This runs outside _gate,
        // so a refusal returns without waiting for other flows.
        if (IsRequired)
        {
            var check = await _appAccountManager.CheckLicenseKeyAsync(key, cancellationToken);

            if (!check.IsAccepted)
            {
                _logger.LogInformation("License: the account refused key {Key}", LicenseHelpers.MaskKey(key));

                return new LicenseActivationResultDto { Error = check.Error ?? LicenseValidationCodes.AccountCheckNotAnswered.GetValidationMessage(), IsUnreachable = check.IsUnreachable, NeedsLogIn = check.NeedsLogIn, Status = Status };
            }

            username = _appAccountManager.GetUsername();
        }

        await _gate.WaitAsync(cancellationToken);
        try
        {
            var stored = Load();
            // Re-entering the stored key keeps its beta flag and account key id. A different key
            // is activated with neither.
            var isAccountKey = stored is not null && LicenseHelpers.IsSameKey(stored.Key, key);

            return await ActivateUnderGateAsync(key, isAccountKey && stored!.IsBeta, isAccountKey ? stored!.LicenseKeyId : null, username, cancellationToken);
        }
        finally
        {
            _gate.Release();
        }
    }

    /* === VALIDATION AND DEACTIVATION === */

    public async Task<LicenseStatusDto> RevalidateAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var license = Load();
            // Without a stored key and activation id, the current status is returned with no
            // network call.
            if (license is null || string.IsNullOrEmpty(license.Key) || string.IsNullOrEmpty(license.ActivationId))
            {
                return Status;
            }

            var now = _timeProvider.GetUtcNow();

            var check = LicenseHelpers.ParseValidation(await _licenseApiClient.ValidateAsync(new LicenseKeyRequestDto { Key = license.Key, ActivationId = license.ActivationId }, cancellationToken), now);

            // Captured before ApplyCheck changes the entity, so a loss of license caused by this
            // check can be detected below.
            var wasLicensed = LicenseHelpers.IsLicensed(LicenseHelpers.GetState(license, now));

            LicenseHelpers.ApplyCheck(license, check, now);

            // The check is applied and stored whatever its outcome, so a refusal or a missed
            // answer persists as well.
            Store(license);
            var status = Publish();

            if (check.Outcome == LicenseCheckOutcome.Granted)
            {
                _logger.LogInformation("License: validated, {State}", status.State);
            }
            else if (LicenseHelpers.IsDefinitive(check.Outcome))
            {
                _logger.LogWarning("License: no longer valid: {Outcome} {Detail}", check.Outcome, check.Detail);
            }
            else
            {
                _logger.LogWarning("License: couldn't be checked ({Outcome}: {Detail}); {State} until {GraceEndsAt}", check.Outcome, check.Detail, status.State, status.GraceEndsAt);
            }

            // Losing the license mid-run is only logged. IsStarted stays set and nothing is
            // stopped here.
            if (wasLicensed && !status.IsLicensed)
            {
                _logger.LogWarning("License: this run goes on; the license gate shows on the next start");
            }
            return status;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Returns null on success or when nothing is stored, and an error message when the server
    /// refuses to deactivate.
    /// </summary>
    public async Task<string?> DeactivateAsync(CancellationToken cancellationToken = default)
    {
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var license = Load();
            if (license is null || string.IsNullOrEmpty(license.Key))
            {
                return null;
            }

            if (!string.IsNullOrEmpty(license.ActivationId))
            {
                var result = LicenseHelpers.ParseDeactivation(await _licenseApiClient.DeactivateAsync(new LicenseKeyRequestDto { Key = license.Key, ActivationId = license.ActivationId }, cancellationToken));

                // NotActivated counts as success because the server already has no such
                // activation. Any other failure keeps the local license.
                if (result.Outcome is not LicenseCheckOutcome.Granted and not LicenseCheckOutcome.NotActivated)
                {
                    _logger.LogWarning("License: deactivating failed: {Outcome} {Detail}", result.Outcome, result.Detail);
                    return LicenseValidationCodes.NotDeactivated.GetValidationMessage(result.Detail ?? "no answer");
                }
            }

            // The stored license is deleted first, then the cache is cleared. _loaded stays true,
            // so Load returns null without reading the repository again.
            _licenseRepository.Delete();

            using (_lock.EnterScope())
            {
                _license = null;
            }

            _logger.LogInformation("License: this computer was deactivated");

            Publish();
            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    /* === ACTIVATION COMMON === */

    private async Task<LicenseActivationResultDto> ActivateUnderGateAsync(string key, bool isBeta, string? licenseKeyId, string? username, CancellationToken cancellationToken)
    {
        // The activation label comes from the machine name and is stored with the license.
        var label = LicenseHelpers.GetLabel(Environment.MachineName);

        _logger.LogInformation("License: activating key {Key} as {Label}", LicenseHelpers.MaskKey(key), label);

        var activation = LicenseHelpers.ParseActivation(await _licenseApiClient.ActivateAsync(
            new LicenseKeyRequestDto
            {
                Key = key,
                Label = label,
                Meta = new Dictionary<string, string>
                {
                    ["os"] = System.Runtime.InteropServices.RuntimeInformation.OSDescription,
                    ["app_version"] = _appUpdater.CurrentVersion,
                },
            }, cancellationToken));

        if (activation.Outcome != LicenseCheckOutcome.Granted)
        {
            _logger.LogWarning("License: activation refused: {Outcome} {Detail}", activation.Outcome, activation.Detail);

            return new LicenseActivationResultDto { Error = LicenseHelpers.GetActivationError(activation), IsActivationLimitReached = activation.Outcome == LicenseCheckOutcome.ActivationLimitReached, IsUnreachable = activation.Outcome == LicenseCheckOutcome.Unreachable, Status = Status };
        }

        var now = _timeProvider.GetUtcNow();

        var license = new LicenseEntity
        {
            Key = key,
            ActivationId = activation.ActivationId,
            Label = label,
            ActivatedAt = now,
            IsBeta = isBeta,
            LicenseKeyId = licenseKeyId,
            AccountUsername = username
        };

        // The new activation is validated at once, so the stored expiry and state come from a real
        // check.
        var check = LicenseHelpers.ParseValidation(await _licenseApiClient.ValidateAsync(new LicenseKeyRequestDto { Key = key, ActivationId = license.ActivationId }, cancellationToken), now);

        // If the check gets no answer, the activation is treated as granted, using the expiry from
        // the activation response.
        if (check.Outcome != LicenseCheckOutcome.Granted && !LicenseHelpers.IsDefinitive(check.Outcome))
        {
            _logger.LogWarning("License: the check after activating got no answer ({Detail}); activated anyway", check.Detail);

            check = new LicenseCheckResultDto {
                Outcome = LicenseCheckOutcome.Granted, ExpiresAt = activation.ExpiresAt
            };
        }

        // On a definitive refusal, the new entity is discarded and the previously stored license
        // stays in place.
        if (check.Outcome != LicenseCheckOutcome.Granted)
        {
            _logger.LogWarning("License: activated, but the check refused it: {Outcome} {Detail}", check.Outcome, check.Detail);

            return new LicenseActivationResultDto { Error = LicenseHelpers.GetActivationError(check), Status = Status };
        }

        // Read before Store replaces the cache, so the replaced license is still known below.
        var previous = Load();

        LicenseHelpers.ApplyCheck(license, check, now);

        Store(license);
        if (IsRequired)
        {
            _started = true;
        }

        if (license.ExpiresAt is { } endsAt)
        {
            _logger.LogInformation("License: activated on this computer, a fixed-term key until {ExpiresAt}", endsAt);
        }
        else
        {
            _logger.LogInformation("License: activated on this computer");
        }

        var status = Publish();

        // Only a different key's old activation is deactivated. For example, with A stored and B
        // activated, B is stored and A is deactivated. If the same key is activated again, the old
        // activation id is left alone. The call uses CancellationToken.None so the caller's
        // cancellation can't interrupt it, and its result is only logged.
        if (LicenseHelpers.HasActivation(previous) && !LicenseHelpers.IsSameKey(previous!.Key, key))
        {
            var result = LicenseHelpers.ParseDeactivation(await _licenseApiClient.DeactivateAsync(new LicenseKeyRequestDto { Key = previous.Key!, ActivationId = previous.ActivationId }, CancellationToken.None));
            _logger.LogInformation("License: the replaced key {Key} was deactivated here: {Outcome}", LicenseHelpers.MaskKey(previous.Key), result.Outcome);
        }

        return new LicenseActivationResultDto {  Status = status };
    }

    /* === LICENSE STORAGE === */

    private LicenseEntity? Load()
    {
        // Reads the repository at most once. Later calls return the cache, including a cached
        // null.
        using (_lock.EnterScope())
        {
            if (!_loaded)
            {
                _license = _licenseRepository.Get();
                _loaded = true;
            }
            return _license;
        }
    }

    /// <summary>
    /// If saving fails with an IO or access error, the failure is logged and the cache is still
    /// updated. The license then holds for this run even though it may not be on disk. Other
    /// exceptions propagate before the cache changes.
    /// </summary>
    private void Store(LicenseEntity license)
    {
        try
        {
            _licenseRepository.Save(license);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger.LogCaught(ex, LogLevel.Warning, nameof(Store));
        }

        using (_lock.EnterScope())
        {
            _license = license;
            _loaded = true;
        }
    }

    /// <summary>
    /// Handlers run synchronously on the calling thread, while the caller still holds _gate.
    /// </summary>
    private LicenseStatusDto Publish()
    {
        var status = Status;

        StatusChanged?.Invoke(status);

        return status;
    }
}
