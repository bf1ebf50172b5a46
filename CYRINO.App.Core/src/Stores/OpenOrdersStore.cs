using Avalonia.Threading;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Stores;

/// <summary>
/// Shared, reference-counted feed of the connected IB account's open orders for the order
/// workspace's widgets. <see cref="Watch"/> holds the widget's interest; the
/// feed is fetched while at least one holder is alive and a connection is up, and empties
/// otherwise.
/// <para>The widgets read <see cref="Orders"/> and subscribe <see cref="Changed"/> for the
/// coarse refresh signal.</para>
/// </summary>
public sealed class OpenOrdersStore
{
    private readonly IOrderManager _orderManager;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<OpenOrdersStore> _logger;

    private bool _connected;

    private int _watchers;
    private CancellationTokenSource? _run;

    /// <summary>
    /// Completed when the order manager reports a change, cutting the poll wait short. The poll is the
    /// fallback, so missing one of these signals is harmless. A completed signal is followed by a short
    /// debounce, so a burst of order changes leads to one refetch rather than one per event.
    /// </summary>
    private volatile TaskCompletionSource _wake = NewWake();

    public OpenOrdersStore(
        IOrderManager orderManager,
        IConnectionManager connectionManager,
        TimeProvider timeProvider,
        ILogger<OpenOrdersStore> logger)
    {
        _logger = logger;
        _orderManager = orderManager;
        _timeProvider = timeProvider;
        // Seeded from the current status because StatusChanged only reports later transitions.
        _connected = connectionManager.Status.State == ConnectionState.Connected;

        connectionManager.StatusChanged += status => Dispatcher.UIThread.Post(() =>
        {
            _connected = status.State == ConnectionState.Connected;
            Update();
        });
        // Refresh only completes the wake source, so it may be called from any thread without
        // touching UI state.
        orderManager.OrdersChanged += Refresh;
    }

    /// <summary>The connected account's open orders, as of the last fetch; empty while disconnected.</summary>
    public IReadOnlyList<OpenOrderDto> Orders { get; private set; } = [];

    /// <summary>Raised on the UI thread when <see cref="Orders"/> is replaced by a newer fetch.</summary>
    public event Action? Changed;

    /// <summary>Holds interest in the feed until the returned token is disposed.</summary>
    public IDisposable Watch()
    {
        _watchers++;
        Update();
        return new Watcher(this);
    }

    /// <summary>Asks for an immediate refetch instead of waiting out the interval.</summary>
    public void Refresh() => _wake.TrySetResult();

    private void Unwatch()
    {
        _watchers--;
        Update();
    }

    private void Update()
    {
        var shouldRun = _watchers > 0 && _connected;
        // The poll is running exactly when _run is non-null; this returns when state already
        // matches, so repeated Update calls start at most one loop.
        if (shouldRun == (_run is not null))
        {
            return;
        }

        if (shouldRun)
        {
            _run = new CancellationTokenSource();
            _ = RunAsync(_run.Token);
            return;
        }

        // Cancelling is enough to stop the loop: its pending delays end with
        // OperationCanceledException, and any fetch posted afterwards sees the cancelled token and
        // is dropped.
        _run!.Cancel();
        _run.Dispose();
        _run = null;

        // Clears Orders on disconnect or last unwatch; Changed fires only if something was shown,
        // so an already empty list raises nothing.
        if (Orders.Count > 0)
        {
            Orders = [];
            Changed?.Invoke();
        }
    }

    private async Task RunAsync(CancellationToken cancellationToken)
    {
        try
        {
            while (true)
            {
                try
                {
                    var orders = await _orderManager.GetOpenOrdersAsync(string.Empty, cancellationToken);
                    Dispatcher.UIThread.Post(() =>
                    {
                        // A fetch that lands after this run was cancelled must not overwrite the
                        // emptied list or a newer run's results.
                        if (!cancellationToken.IsCancellationRequested)
                        {
                            Orders = orders;
                            Changed?.Invoke();
                        }
                    });
                }
                catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
                {
                    _logger.LogCaught(ex, LogLevel.Warning);
                }

                // Poll cadence, but wake early the moment an order change is reported.
                var wake = _wake;
                await Task.WhenAny(wake.Task, Task.Delay(AccountConstants.OrdersRefreshInterval, _timeProvider, cancellationToken));
                cancellationToken.ThrowIfCancellationRequested();
                if (!wake.Task.IsCompleted)
                {
                    continue;
                }

                // Replaced before the debounce, so changes reported during the delay complete the
                // new source and trigger one more prompt refetch.
                _wake = NewWake();

                // Batch the event storm into one refetch.
                await Task.Delay(OrderConstants.OrdersChangedDebounce, _timeProvider, cancellationToken);
            }
        }
        catch (OperationCanceledException ex)
        {
            _logger.LogCancelled(ex);
        }
    }

    /// <summary>
    /// Continuations run asynchronously so TrySetResult from an event thread never runs the poll
    /// loop inline.
    /// </summary>
    private static TaskCompletionSource NewWake() => new(TaskCreationOptions.RunContinuationsAsynchronously);

    private sealed class Watcher(OpenOrdersStore store) : IDisposable
    {
        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            store.Unwatch();
        }

        private bool _disposed;
    }
}
