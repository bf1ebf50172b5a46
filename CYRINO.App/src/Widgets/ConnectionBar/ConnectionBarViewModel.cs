/*
 * Keeps the connection bar's bound state in sync with whichever broker is active. Apply runs once
 * at construction and again whenever the connection status, gateway status or display time zone
 * changes. Each run rebuilds every flag, the state text and the error from the current statuses,
 * so no earlier state carries over. For CTrader only the connection status counts; for IB the
 * gateway state comes first and the connection status is used only while the gateway is running.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DrabeTia.Exceptions;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Dtos.Gateway;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Widgets.ConnectionBar;

/// <summary>
/// Status source + controls for the connection bar, broker-aware: when the active broker is CTrader the bar reads
/// the cTrader gateway/connection (<see cref="IConnectionManager"/>) instead of IB Gateway/TWS
/// (<see cref="IGatewayManager"/>).
/// </summary>
public partial class ConnectionBarViewModel : ViewModelBase
{
    private readonly IConnectionManager _connectionManager;
    private readonly IGatewayManager _gatewayManager;
    private readonly DisplayTimeStore _displayTime;

    public ConnectionBarViewModel(IConnectionManager connectionManager, IGatewayManager gatewayManager, DisplayTimeStore displayTime)
    {
        _connectionManager = connectionManager;
        _gatewayManager = gatewayManager;
        _displayTime = displayTime;
        // Runs before the handlers are attached so the bar shows the current status immediately
        // rather than waiting for the first event.
        Apply();
        // Posts Apply to the UI thread so the bound properties are set there, whatever thread
        // raises StatusChanged.
        connectionManager.StatusChanged += _ => Avalonia.Threading.Dispatcher.UIThread.Post(Apply);
        gatewayManager.StatusChanged += _ => Avalonia.Threading.Dispatcher.UIThread.Post(Apply);
        displayTime.ZoneChanged += Apply;
    }

    /// <summary>
    /// These notifications let the log-out command re-check CanLogOut, which is derived from
    /// CanLogIn.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogOutCommand))] private bool isConnected;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogOutCommand))] private bool isConnecting;
    [ObservableProperty] private bool isFailed;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(LogOutCommand))] private bool canLogIn;
    [ObservableProperty] private string stateText = string.Empty;
    [ObservableProperty] private string? errorMessage;
    [ObservableProperty] private bool isCtrader;

    /// <summary>
    /// Not an observable field, so each Apply path raises its change notification by hand after
    /// setting CanLogIn.
    /// </summary>
    public bool CanLogOut => !CanLogIn;

    /// <summary>
    /// Log-out follows the active broker: CTrader disconnects the connection, while IB stops the
    /// gateway.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanLogOut))]
    private Task LogOutAsync() => IsCtrader ? _connectionManager.DisconnectAsync() : _gatewayManager.StopAsync();

    /// <summary>Attaches to an already running IB Gateway.</summary>
    public Task<bool> AttachRunningGatewayAsync() => _gatewayManager.AttachRunningAsync();

    private void Apply()
    {
        var gw = _gatewayManager.Status;
        var conn = _connectionManager.Status;
        IsCtrader = _connectionManager.ActiveBroker == BrokerKind.CTrader;
        if (IsCtrader) { ApplyCtrader(conn); return; }
        // For IB, connected needs both layers. A running gateway whose connection is still
        // Connecting counts as connecting, not connected.
        IsConnected = gw.State == GatewayState.Running && conn.State == ConnectionState.Connected;
        IsConnecting = gw.State is GatewayState.Starting or GatewayState.AwaitingLogin or GatewayState.LoggingOut
                    || (gw.State == GatewayState.Running && conn.State is ConnectionState.Connecting or ConnectionState.Reconnecting);
        IsFailed = gw.State == GatewayState.Failed || (gw.State == GatewayState.Running && conn.State == ConnectionState.Failed);
        // Log-in is offered only when the gateway is stopped or failed. Any other gateway state,
        // including running, enables log-out instead.
        CanLogIn = gw.State is GatewayState.Stopped or GatewayState.Failed;
        OnPropertyChanged(nameof(CanLogOut));

        StateText = gw.State switch
        {
            GatewayState.Starting => "Starting IB Gateway…",
            GatewayState.AwaitingLogin => "Log in in the IB Gateway window…",
            GatewayState.LoggingOut => "Logging out…",
            GatewayState.Failed => "Login failed — click to retry",
            GatewayState.Running => FormatConnection(conn),
            _ => "Not logged in — click to log in",
        };

        // While the gateway runs, the connection error is shown. Otherwise the gateway's own error
        // is shown.
        ErrorMessage = gw.State == GatewayState.Running ? conn.Error : gw.Error;
    }

    private void ApplyCtrader(ConnectionStatusDto connection)
    {
        IsConnected = connection.State == ConnectionState.Connected;
        IsConnecting = connection.State is ConnectionState.Connecting or ConnectionState.Reconnecting;
        IsFailed = connection.State == ConnectionState.Failed;
        CanLogIn = connection.State is ConnectionState.Disconnected or ConnectionState.Failed;
        OnPropertyChanged(nameof(CanLogOut));
        // Disconnected gets its own log-in prompt here, so FormatConnection's fallback text is
        // reached only from the IB path.
        StateText = connection.State == ConnectionState.Disconnected ? "cTrader not connected — click to log in" : FormatConnection(connection);
        ErrorMessage = connection.Error;
    }

    /// <summary>
    /// The attempt is shown one-based, so a ReconnectAttempt of 0 reads "attempt 1". A missing
    /// NextAttemptAt leaves the time empty; otherwise it is formatted in the display time zone.
    /// </summary>
    private string FormatConnection(ConnectionStatusDto status) => status.State switch
    {
        ConnectionState.Connecting => $"Connecting to {status.Endpoint}…",
        ConnectionState.Connected => $"Connected — {status.Endpoint}",
        ConnectionState.Failed => $"Connection failed — {status.Endpoint}",
        ConnectionState.Reconnecting => $"Reconnecting to {status.Endpoint} (attempt {status.ReconnectAttempt + 1}, next at {(status.NextAttemptAt is { } next ? _displayTime.Format(next, "HH:mm:ss") : "")})",
        _ => "Gateway running — not connected",
    };
}
