using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Onboarding;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Requests.Onboarding;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Onboarding;

/// <summary>
/// The onboarding broker step. It lists the broker servers, preselects the last one used
/// (falling back to the first available row), and on Continue records the choice, switches the live
/// broker when needed, and signals Done so the driver advances.
/// </summary>
public partial class BrokerPickerViewModel : ViewModelBase
{
  private readonly IOnboardingManager _onboardingManager;
  private readonly IConnectionManager _connectionManager;
  private readonly ILogger<BrokerPickerViewModel> _logger;

  /// <summary>Fired once the broker is recorded and switched; the driver advances on it.</summary>
  public event Action? Done;

  /// <summary>The broker servers on offer, in display order.</summary>
  public IReadOnlyList<BrokerDto> Brokers { get; }

  [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ContinueCommand))]
  private BrokerDto? _selected;

  [ObservableProperty]
  private bool _rememberChoice;

  [ObservableProperty]
  private string? _errorMessage;

  /// <summary>The broker the user chose, set on Continue.</summary>
  public BrokerKind? Chosen { get; private set; }

  public BrokerPickerViewModel(
    IOnboardingManager onboardingManager,
    IConnectionManager connectionManager,
    ILogger<BrokerPickerViewModel> logger)
  {
    _onboardingManager = onboardingManager;
    _connectionManager = connectionManager;
    _logger = logger;

    Brokers = onboardingManager.GetBrokers();

    /* Preselect the last broker used when it is available, else the first available row. */
    OnboardingStatusDto status = onboardingManager.Status;
    // The active broker is handed in as the fallback when no last choice is stored.
    BrokerKind last = status.GetLastBroker(connectionManager.ActiveBroker);
    // A remembered broker that is now unavailable is skipped; if no row is available, Selected
    // stays null and Continue stays disabled.
    Selected = Brokers.FirstOrDefault(x => x.Kind == last && x.IsAvailable)
      ?? Brokers.FirstOrDefault(x => x.IsAvailable);

    RememberChoice = status.RememberBroker;
  }

  /// <summary>
  /// Continue is enabled only for an available row, so a null or unavailable selection cannot reach
  /// the command.
  /// </summary>
  private bool CanContinue
    => Selected is { IsAvailable: true };

  /// <summary>Records the broker, switches when it differs from the live one, then signals Done.</summary>
  [RelayCommand(CanExecute = nameof(CanContinue))]
  private async Task ContinueAsync()
  {
    BrokerDto? broker = Selected;
    if (broker == null) return;

    try
    {
      // The choice is recorded before any switch, so it is kept even if the switch then fails.
      _onboardingManager.ChooseBroker(new ChooseBrokerRequest()
      {
        Broker = broker.Kind,
        Remember = RememberChoice,
      });

      /* Switch only when this differs and nothing is already up, so a single gateway is kept. */
      if (broker.Kind != _connectionManager.ActiveBroker &&
        _connectionManager.Status.State is ConnectionState.Disconnected or ConnectionState.Failed)
      {
        // A failure here skips Chosen and Done, and the user stays on this step.
        await _connectionManager.SwitchBrokerAsync(new SwitchBrokerRequest()
        {
          Broker = broker.Kind,
        });
      }

      // Chosen is set only on success, just before Done, so the driver reads it once the step has
      // finished.
      Chosen = broker.Kind;
      Done?.Invoke();
    }
    catch (DrabeTiaBadRequestException ex)
    {
      LogHelpers.LogCaught(_logger, ex, LogLevel.Information);
      ErrorMessage = ErrorMessageHelpers.ToUserMessage(ex);
    }
  }
}
