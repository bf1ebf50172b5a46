/*
 * Checks for a newer app release and installs it, and reports progress through a status object
 * that raises StatusChanged each time it is set. CheckAsync fetches the latest release and keeps
 * it in _latest only if its tag is newer than the running version. It logs a message the first
 * time each new tag is seen. InstallAsync takes that stored release, picks the asset matching the
 * updater's suffix, downloads it with progress, then applies it and restarts. Both methods share
 * one single-slot semaphore, so a call made while another is running returns at once and is not
 * queued.
 */
using CYRINO.Contracts.Dtos.Updates;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using DrabeTia.Validation.Contracts;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class UpdateManager : IUpdateManager
{
    private IAppUpdater _appUpdater;
    private IMessageLogManager _messageLogManager;
    private ILogger<UpdateManager> _logger;
    /// <summary>
    /// Normalized once here so every IsNewer comparison and status uses the same form.
    /// </summary>
    private readonly string _currentVersion;
    private readonly SemaphoreSlim _gate;
    /// <summary>
    /// Set only when a fetched release is newer than the running version. InstallAsync reads it and
    /// does nothing when it is null.
    /// </summary>
    private AppReleaseDto? _latest;
    /// <summary>
    /// Keeps repeated rate-limit warnings out of the message log until a fetch succeeds.
    /// </summary>
    private bool _rateLimitAnnounced;

    private UpdateStatusDto? _status;

    public UpdateManager(
        IAppUpdater appUpdater,
        IMessageLogManager messageLogManager,
        ILogger<UpdateManager> logger)
    {
        _appUpdater = appUpdater;
        _messageLogManager = messageLogManager;
        _logger = logger;
        _currentVersion = UpdateHelpers.NormalizeVersion(_appUpdater.CurrentVersion);
        _gate = new SemaphoreSlim(1, 1);
    }

    public event Action<UpdateStatusDto>? StatusChanged;

    public UpdateStatusDto Status
    {
        // Creates an Idle status on first read without raising StatusChanged.
        get => _status ?? (_status = UpdateHelpers.CreateStatus(UpdateState.Idle, _currentVersion, null, _appUpdater.CannotInstallReason));
        private set
        {
            _status = value;
            // Raised on every assignment, even when the new status matches the old one.
            StatusChanged?.Invoke(value);
        }
    }

    public async Task CheckAsync(CancellationToken cancellationToken = default)
    {
        // A zero timeout makes this a try-acquire: it returns false at once if the gate is held,
        // and the call completes without checking.
        if (!await _gate.WaitAsync(0, cancellationToken))
        {
            return;
        }

        UpdateStatusDto? previous = null;
        try
        {
            if (Status.State == UpdateState.ReadyToRestart)
            {
                return;
            }

            // Saved so a rate-limited check can put back the status from before Checking.
            previous = Status;
            Status = UpdateHelpers.CreateStatus(UpdateState.Checking, _currentVersion, _latest, _appUpdater.CannotInstallReason);

            AppReleaseDto release = await _appUpdater.GetLatestReleaseAsync(cancellationToken);
            // Cleared after a successful fetch, so the next rate limit is announced again.
            _rateLimitAnnounced = false;
            bool newlyAvailable = false;

            if (UpdateHelpers.IsNewer(release.Tag, _currentVersion))
            {
                // If _latest is null, or holds a different tag, this is true and the message is
                // logged. If the same tag is fetched again, it is false and the message is not
                // repeated.
                newlyAvailable = _latest?.Tag != release.Tag;
                _latest = release;
            }
            else
            {
                // A release that is not newer clears any stored one, so InstallAsync then has
                // nothing to install.
                _latest = null;
            }

            Status = UpdateHelpers.CreateStatus(
                _latest == null ? UpdateState.UpToDate : UpdateState.UpdateAvailable,
                _currentVersion,
                _latest,
                _appUpdater.CannotInstallReason);

            if (newlyAvailable)
            {
                _messageLogManager.Add(MessageSeverity.Information, "Updates", $"Version {Status.LatestVersion} is available (running {_currentVersion}).");
            }
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            // Reached only when the caller's own token was cancelled. The status falls back to
            // UpdateAvailable if a release is known, otherwise to Idle.
            LogHelpers.LogCancelled(_logger, ex, nameof(CheckAsync));
            Status = UpdateHelpers.CreateStatus(_latest == null ? UpdateState.Idle : UpdateState.UpdateAvailable, _currentVersion, _latest, _appUpdater.CannotInstallReason);
        }
        catch (UpdateRateLimitedException ex)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Information, nameof(CheckAsync));
            if (!_rateLimitAnnounced)
            {
                _messageLogManager.Add(MessageSeverity.Warning, "Updates", ex.Message);
            }
            _rateLimitAnnounced = true;
            // Returns to the earlier status instead of reporting an error.
            Status = previous ?? UpdateHelpers.CreateStatus(UpdateState.Idle, _currentVersion, _latest, _appUpdater.CannotInstallReason);
        }
        catch (Exception ex)
        {
            var message = "Update check failed: " + ex.Message;
            _messageLogManager.Add(MessageSeverity.Error, "Updates", message, ex);
            Status = UpdateHelpers.CreateStatus(
                UpdateState.Unavailable,
                _currentVersion,
                _latest,
                _appUpdater.CannotInstallReason,
                error: message);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task InstallAsync(CancellationToken cancellationToken = default)
    {
        if (!await _gate.WaitAsync(0, cancellationToken))
        {
            return;
        }

        try
        {
            AppReleaseDto? release = _latest;
            // Nothing happens without a known newer release, or once a restart is already pending.
            if (release == null || Status.State == UpdateState.ReadyToRestart)
            {
                return;
            }

            var reason = _appUpdater.CannotInstallReason;
            AppReleaseAssetDto? asset = UpdateHelpers.SelectAsset(release.Assets, _appUpdater.AssetSuffix);
            // The updater's own reason takes precedence. If there is none, a missing asset yields
            // the NoInstallerAsset message for the suffix.
            var validationMessage = reason ?? (asset == null ? UpdateValidationCodes.NoInstallerAsset.GetValidationMessage(_appUpdater.AssetSuffix) : null);
            if (validationMessage != null || asset == null)
            {
                // The general catch below turns this into an Unavailable status that carries the
                // message.
                throw new InvalidOperationException(validationMessage);
            }

            Status = UpdateHelpers.CreateStatus(UpdateState.Downloading, _currentVersion, release, reason, progress: 0);
            // Progress<T> may run its callback later through the captured context. The state check
            // stops late reports from overwriting a status that has since moved on.
            var progress = new Progress<double>(value =>
            {
                if (Status.State == UpdateState.Downloading)
                {
                    Status = UpdateHelpers.CreateStatus(UpdateState.Downloading, _currentVersion, release, reason, progress: value);
                }
            });

            await _appUpdater.DownloadAsync(asset, progress, cancellationToken);
            _appUpdater.ApplyAndRestart();
            // Set only after ApplyAndRestart returns. If it throws, the status becomes Unavailable
            // instead.
            Status = UpdateHelpers.CreateStatus(UpdateState.ReadyToRestart, _currentVersion, release, reason);
            _messageLogManager.Add(MessageSeverity.Information, "Updates", "Restarting into version " + Status.LatestVersion + ".");
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            LogHelpers.LogCancelled(_logger, ex, nameof(InstallAsync));
            // After cancellation, the stored release stays offered for another install attempt.
            Status = UpdateHelpers.CreateStatus(UpdateState.UpdateAvailable, _currentVersion, _latest, _appUpdater.CannotInstallReason);
        }
        catch (Exception ex)
        {
            var message = "Update failed: " + ex.Message;
            _messageLogManager.Add(MessageSeverity.Error, "Updates", message, ex);
            Status = UpdateHelpers.CreateStatus(
                UpdateState.Unavailable,
                _currentVersion,
                _latest,
                _appUpdater.CannotInstallReason,
                error: message);
        }
        finally
        {
            _gate.Release();
        }
    }
}
