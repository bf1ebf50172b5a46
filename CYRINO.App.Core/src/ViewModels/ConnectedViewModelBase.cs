/*
 * Base for widget view models whose work depends on the broker connection. It keeps two nested
 * cancellation scopes: a session that exists while the broker is connected and the widget is
 * available, and a streams scope linked to it that exists only while the widget is also shown.
 * Status events, posted to the UI thread, and the SetShown and SetAvailable calls drive the
 * transitions and call the virtual hooks in a fixed order. RunPeriodicAsync is a polling loop that
 * subclasses run under either token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Controls;
using CYRINO.App.Helpers;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;


namespace CYRINO.App.ViewModels;

public abstract class ConnectedViewModelBase
    : ViewModelBase, IDisposable, IWidgetVisibility
{
    private bool _available = true;

    // Off-screen widgets keep their session but their streams pause. A widget
    // starts shown, so the first fetch is never deferred behind a hide/show flip.
    private bool _isShown = true;

    private readonly IConnectionManager _connectionManager;
    /// <summary>
    /// Kept apart from IsConnected so SetAvailable can re-run SetConnected without a fresh status
    /// event.
    /// </summary>
    private bool _brokerConnected;
    /// <summary>
    /// Stays false until the posted constructor callback runs, so the virtual capabilities hook
    /// never fires during base construction, before subclass fields are set.
    /// </summary>
    private bool _constructed;
    private CancellationTokenSource? _session;
    private CancellationTokenSource? _streams;
    private bool _disposed;
    private bool _isConnected;
    private string? _errorMessage;
    private BrokerKind _activeBroker;
    private BrokerCapabilities _capabilities;

    protected ConnectedViewModelBase(
        IConnectionManager connectionManager,
        ILogger logger)
    {
        _connectionManager = connectionManager;
        Logger = logger;

        ActiveBroker = connectionManager.ActiveBroker;
        Capabilities = connectionManager.Capabilities;

        connectionManager.StatusChanged += OnStatusChanged;

        // Posting defers the first hook calls until the derived constructor has finished, so
        // OnConnected only ever runs on a fully built object.
        Dispatcher.UIThread.Post(() =>
        {
            _constructed = true;
            OnCapabilitiesChanged();
            SetConnected(connectionManager.Status.State == ConnectionState.Connected);
        });
    }

    protected ILogger Logger { get; }


    public bool IsConnected
    {
        get => _isConnected;
        set => SetProperty(ref _isConnected, value);
    }

    public string? ErrorMessage
    {
        get => _errorMessage;
        set => SetProperty(ref _errorMessage, value);
    }

    public BrokerKind ActiveBroker
    {
        get => _activeBroker;
        private set => SetProperty(ref _activeBroker, value);
    }

    // Supported broker protocols of the active connection.
    public BrokerCapabilities Capabilities
    {
        get => _capabilities;
        private set
        {
            // Written out instead of SetProperty so the subclass hook runs between the changing
            // and changed notifications, with the new value already stored.
            if (EqualityComparer<BrokerCapabilities>.Default.Equals(_capabilities, value))
            {
                return;
            }

            OnPropertyChanging();
            _capabilities = value;
            OnCapabilitiesChanged(value);
            OnPropertyChanged();
        }
    }

    public bool Supports(BrokerCapabilities required)
        => BrokerCapabilityHelpers.Supports(Capabilities, required);

    // Plain notification hook that subclasses may override; it runs on each
    // Capabilities change once construction has completed.
    protected virtual void OnCapabilitiesChanged()
    {
    }

    public bool IsShown
    {
        get => _isShown;
        private set => SetProperty(ref _isShown, value);
    }

    // True while the streams are running, i.e. the widget is connected and
    // shown.
    protected bool IsStreaming => _streams != null;

    // Already cancelled while no streams are running.
    protected CancellationToken StreamsToken => _streams?.Token ?? new CancellationToken(canceled: true);

    /// <summary>
    /// CancelStreams is called directly rather than StopStreams, so neither OnStreamsStopped nor
    /// OnDisconnected runs on dispose.
    /// </summary>
    public virtual void Dispose()
    {
        // Set first so status callbacks already queued on the dispatcher become no-ops.
        _disposed = true;

        Logger.LogDebug("Widget disposed");

        _connectionManager.StatusChanged -= OnStatusChanged;

        CancelStreams();

        CancelSession();

        GC.SuppressFinalize(this);
    }

    public void SetShown(bool isShown)
    {
        if (_disposed || isShown == IsShown)
        {
            return;
        }

        IsShown = isShown;
        Logger.LogDebug(isShown ? "Widget shown" : "Widget hidden");

        if (isShown)
        {
            // Handlers that refresh on re-activation run before the streams
            // restart, so OnShownChanged() runs before the first poll.
            OnShownChanged();
            // StartStreams does nothing without a session, so showing a disconnected widget only
            // flips IsShown.
            StartStreams();
        }
        else
        {
            StopStreams();
            OnShownChanged();
        }
    }

    public void SetAvailable(bool isAvailable)
    {
        if (_disposed || isAvailable == _available)
        {
            return;
        }

        _available = isAvailable;
        Logger.LogDebug(isAvailable ? "Widget available" : "Widget unavailable with this broker");

        // Re-enter the connect cycle so the subscriptions reflect the new
        // capability instead of polling a message that only ever comes back
        // as BrokerFailed.
        SetConnected(_brokerConnected);
    }

    // OnStreamsStopped() runs once the streams are gone: on disconnect or
    // while off screen.
    protected virtual void OnConnected(CancellationToken session)
    {
    }

    protected virtual void OnDisconnected()
    {
    }

    protected virtual void OnStreamsStarted(CancellationToken streams)
    {
    }

    protected virtual void OnShownChanged()
    {
    }

    protected virtual void OnStreamsStopped()
    {
    }

    /// <summary>
    /// Replaces the session without calling OnDisconnected: OnStreamsStopped runs if streams were
    /// live, then OnConnected with the new token, then OnStreamsStarted if shown. Does nothing
    /// while disconnected.
    /// </summary>
    protected void RestartSession()
    {
        if (!IsConnected)
        {
            return;
        }

        StopStreams();
        CancelSession();

        _session = new CancellationTokenSource();
        OnConnected(_session.Token);

        StartStreams();
    }

    /// <summary>
    /// Runs work at once, then on each timer tick until cancelled. A success clears ErrorMessage;
    /// any other failure is logged and shown, and the loop keeps going. PeriodicTimer coalesces
    /// ticks missed during slow work into one. Cancellation ends the loop with a log entry.
    /// </summary>
    protected async Task RunPeriodicAsync(
        Func<CancellationToken, Task> work,
        TimeSpan interval,
        CancellationToken cancellationToken)
    {
        try
        {
            using var timer = new PeriodicTimer(interval);

            do
            {
                try
                {
                    await work(cancellationToken);

                    ErrorMessage = null;
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    Logger.LogCaught(ex, LogLevel.Warning);

                    ErrorMessage = ex.ToUserMessage();
                }
            }
            while (await timer.WaitForNextTickAsync(cancellationToken));
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
    }

    private void OnStatusChanged(ConnectionStatusDto status)
    {
        Dispatcher.UIThread.Post(() =>
        {
            if (!_disposed)
            {
                ActiveBroker = _connectionManager.ActiveBroker;
                Capabilities = _connectionManager.Capabilities;
            }

            SetConnected(status.State == ConnectionState.Connected);
        });
    }

    private void SetConnected(bool brokerConnected)
    {
        _brokerConnected = brokerConnected;

        // Example: broker Connected but widget unavailable gives false, so the session is torn
        // down and OnDisconnected runs while the broker is still up.
        var connected = brokerConnected && _available;
        if (_disposed || connected == IsConnected)
        {
            return;
        }

        IsConnected = connected;
        Logger.LogDebug(connected ? "Widget connected" : "Widget disconnected");

        StopStreams();

        CancelSession();

        if (connected)
        {
            _session = new CancellationTokenSource();
            OnConnected(_session.Token);
            StartStreams();
        }
        else
        {
            OnDisconnected();
        }
    }

    private void StartStreams()
    {
        // A no-op unless there are no streams yet, a session exists and the widget is shown, so
        // callers may invoke it unconditionally.
        if (_streams != null || _session is not { } session || !IsShown)
        {
            return;
        }

        // Linked to the session, so cancelling the session also cancels this token.
        _streams = CancellationTokenSource.CreateLinkedTokenSource(session.Token);
        OnStreamsStarted(_streams.Token);
    }

    private void StopStreams()
    {
        // Keeps OnStreamsStopped from firing when no streams were running.
        if (_streams == null)
        {
            return;
        }

        CancelStreams();
        OnStreamsStopped();
    }

    private void CancelStreams()
    {
        _streams?.Cancel();
        _streams?.Dispose();
        // Nulling the field makes IsStreaming false and StreamsToken return an already cancelled
        // token.
        _streams = null;
    }

    private void CancelSession()
    {
        _session?.Cancel();
        _session?.Dispose();
        _session = null;
    }

    private void OnCapabilitiesChanged(BrokerCapabilities value)
    {
        if (_constructed)
        {
            OnCapabilitiesChanged();
        }
    }
}
