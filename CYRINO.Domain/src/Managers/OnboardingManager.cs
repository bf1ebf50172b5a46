/*
 * Runs the onboarding flow, made up of the broker choice and a tutorial whose state lives in the
 * onboarding part of the saved settings. Every mutating call goes through Change. Change applies a
 * helper to the settings under a lock and saves them only when the helper reports a change. It
 * then clears the step-done flag and raises StatusChanged outside the lock. The step-done flag
 * lives only in memory, and ReportAction sets it once the current step's action arrives. The
 * connection status is followed from construction, so a first broker connection starts the
 * tutorial.
 */
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Dtos.Onboarding;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Onboarding;

namespace CYRINO.Domain.Managers;

/// <inheritdoc cref="IOnboardingManager"/>
public class OnboardingManager : IOnboardingManager
{
    private readonly ISettingsRepository _settingsRepository;
    private readonly ILogger<OnboardingManager> _logger;
    private readonly Lock _lock = new();
    /// <summary>
    /// Whether the current step's action has been reported. It isn't saved, and every saved change
    /// clears it.
    /// </summary>
    private bool _stepDone;

    /// <summary>Creates the manager and follows the connection status.</summary>
    /// <param name="settingsRepository">Settings holding the onboarding part.</param>
    /// <param name="connectionManager">Connection status — the first broker connection starts the tutorial.</param>
    /// <param name="logger">Writes the events of the tutorial.</param>
    public OnboardingManager(ISettingsRepository settingsRepository, IConnectionManager connectionManager, ILogger<OnboardingManager> logger)
    {
        _settingsRepository = settingsRepository;
        _logger = logger;
        connectionManager.StatusChanged += OnConnectionStatusChanged;
        // Applies the status already current at construction, so a connection made before the
        // subscription is handled too. No StatusChanged handler can be attached yet.
        OnConnectionStatusChanged(connectionManager.Status);
    }

    /// <inheritdoc />
    public event Action<OnboardingStatusDto>? StatusChanged;

    /// <inheritdoc />
    public OnboardingStatusDto Status
    {
        get
        {
            using (_lock.EnterScope())
            {
                // Built afresh on each read from the saved settings together with the in-memory
                // step flag.
                return OnboardingHelpers.CreateStatus(_settingsRepository.Get().Onboarding, _stepDone);
            }
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<BrokerDto> GetBrokers() => OnboardingHelpers.Brokers;

    /// <inheritdoc />
    public void ChooseBroker(ChooseBrokerRequest request)
    {
        request.Validate();
        // The non-short-circuit | runs both helpers. Example: the same broker (false) plus
        // Remember = true newly set (true) gives true and one save. With Remember null, the second
        // operand is false and SetRememberBroker isn't called.
        if (Change(x => OnboardingHelpers.ChooseBroker(x, request.Broker) | (request.Remember.HasValue && OnboardingHelpers.SetRememberBroker(x, request.Remember.Value))))
        {
            _logger.LogInformation("Broker picked: {Broker}, remembered: {Remember}", request.Broker, request.Remember?.ToString() ?? "unchanged");
        }
    }

    /// <inheritdoc />
    public void SetRememberBroker(bool remember)
    {
        if (Change(x => OnboardingHelpers.SetRememberBroker(x, remember)))
        {
            _logger.LogInformation("Broker choice remembered: {Remember}", remember);
        }
    }

    /// <inheritdoc />
    public void NextStep()
    {
        if (Change(OnboardingHelpers.Next))
        {
            // Status is read again under the lock after the change. A null step means the tutorial
            // is over.
            _logger.LogInformation("Tutorial: now {Step}", Status.Step?.Step.ToString() ?? "done");
        }
    }

    /// <inheritdoc />
    public void PreviousStep()
    {
        if (Change(OnboardingHelpers.Back))
        {
            _logger.LogInformation("Tutorial: back to {Step}", Status.Step?.Step);
        }
    }

    /// <inheritdoc />
    public void SkipTutorial()
    {
        if (Change(OnboardingHelpers.Skip))
        {
            _logger.LogInformation("Tutorial skipped");
        }
    }

    /// <inheritdoc />
    public void RestartTutorial()
    {
        if (Change(OnboardingHelpers.Restart))
        {
            _logger.LogInformation("Tutorial restarted");
        }
    }

    /// <inheritdoc />
    public void ReportAction(TutorialAction action)
    {
        OnboardingStatusDto status;
        using (_lock.EnterScope())
        {
            // An action counts once per step, and only if the helper says it completes the current
            // step. Repeats are ignored until a saved change clears the flag.
            if (_stepDone || !OnboardingHelpers.Completes(_settingsRepository.Get().Onboarding, action))
            {
                return;
            }
            _stepDone = true;
            status = OnboardingHelpers.CreateStatus(_settingsRepository.Get().Onboarding, true);
        }
        _logger.LogInformation("Tutorial step done: {Action}", action);
        StatusChanged?.Invoke(status);
    }

    /// <summary>Starts the tutorial at the very first broker connection.</summary>
    /// <param name="status">The new connection status.</param>
    private void OnConnectionStatusChanged(ConnectionStatusDto status)
    {
        if (status.State == ConnectionState.Connected && Change(x => OnboardingHelpers.Connected(x, status.Broker)))
        {
            _logger.LogInformation("Onboarding: first broker connection, the tutorial starts");
        }
    }

    /// <summary>Runs a change on the onboarding part, saves it, and starts the current step fresh. False when it was a no-op.</summary>
    /// <param name="change">The change on the onboarding part; false when nothing had to change.</param>
    private bool Change(Func<OnboardingEntity, bool> change)
    {
        OnboardingStatusDto status;
        using (_lock.EnterScope())
        {
            var settings = _settingsRepository.Get();
            if (!change(settings.Onboarding))
            {
                return false;
            }
            // The whole settings object is saved, not just the onboarding part.
            _settingsRepository.Save(settings);
            _stepDone = false;
            status = OnboardingHelpers.CreateStatus(settings.Onboarding, false);
        }
        // Raised with the status captured inside the lock, so handlers run with the lock free.
        StatusChanged?.Invoke(status);
        return true;
    }
}
