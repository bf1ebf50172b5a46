/*
 * Streams order-book updates from the market-depth manager into a `LatestValue` slot that keeps
 * only the newest update. `Subscribe` stores the request and session token, and `SetOpen` flips
 * the open flag. Both go through `Restart`, which cancels any running stream and then starts a new
 * background reader only if a request exists, the feed is open and the session is not cancelled.
 * Each new reader waits for the previous one to end before it enumerates. Errors other than
 * cancellation go to `onError`, unless the stream was already cancelled.
 */
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.MarketDepth;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Depth;

public sealed class DepthFeed : IDisposable
{
    private Task _reader;

    private CancellationTokenSource? _stream;

    private CancellationToken _session;

    private SubscribeOrderBookRequest? _request;

    private ILogger? _logger;

    private IMarketDepthManager _marketDepthManager;

    private Action<Exception, CancellationToken> _onError;

    private bool _isOpen;

    public DepthFeed(IMarketDepthManager marketDepthManager, Action<Exception, CancellationToken> onError, ILogger? logger = null)
    {
        _marketDepthManager = marketDepthManager;

        _onError = onError;

        _logger = logger;

        // An already-cancelled token makes `Restart` start nothing until `Subscribe` supplies a
        // real session.
        _session = new CancellationToken(true);

        // A completed task gives the first reader nothing to wait on.
        _reader = Task.CompletedTask;

        _isOpen = true;

        Pending = new LatestValue<OrderBookDto>();
    }

    /// <summary>Gets the open state.</summary>
    public bool IsOpen => _isOpen;

    /// <summary>
    /// True from the moment `Restart` creates a linked source until the next `Cancel`.
    /// </summary>
    public bool IsSubscribed => _stream is not null;

    /// <summary>Gets the pending update.</summary>
    public LatestValue<OrderBookDto> Pending { get; private set; }

    /// <summary>Starts async enumeration of updates.</summary>
    public void Subscribe(SubscribeOrderBookRequest request, CancellationToken session)
    {
        _request = request;
        
        _session = session;

        Restart();
    } 


    /// <summary>Sets the open state.</summary>
    public void SetOpen(bool isOpen)
    {
        // A repeated state returns early, so the running stream is not torn down and restarted.
        if (isOpen == _isOpen)
            return;

        _isOpen = isOpen;

        Restart();
    }

    public void Dispose()
    {
        _request = null;

        Cancel();
    }

    private void Restart()
    {
        Cancel();

        // Cancellation comes first, so closing, disposing or a dead session still stops the old
        // reader when no new one starts.
        if (_request is null || !IsOpen || _session.IsCancellationRequested)
            return;

        _stream = CancellationTokenSource.CreateLinkedTokenSource(_session);

        // Each run gets a fresh slot, and `target` is captured, so an old reader still finishing
        // writes only to its own slot and not to the new `Pending`.
        Pending = new LatestValue<OrderBookDto>();

        var target = Pending;

        var cancellationToken = _stream.Token;

        var request = _request;

        var previous = _reader;

        // `CancellationToken.None` makes `ReadAsync` always run, so it always awaits `previous`,
        // even when the token is already cancelled.
        _reader = Task.Run(() => ReadAsync(request, target, previous, cancellationToken), CancellationToken.None);
    }

    private async Task ReadAsync(SubscribeOrderBookRequest request,  LatestValue<OrderBookDto> pending, Task previous, CancellationToken cancellationToken)
    {
        // Waits for the prior reader to finish without rethrowing its faults, so two enumerations
        // never overlap.
        await previous.ConfigureAwait(ConfigureAwaitOptions.SuppressThrowing);

        if (cancellationToken.IsCancellationRequested)
            return;

        try
        {
            await foreach (var orderBookDto in _marketDepthManager.SubscribeOrderBookAsync(request, cancellationToken).ConfigureAwait(false))
            {
                pending.Set(orderBookDto);
            }
        }
        catch (OperationCanceledException ex)
        {
            if (_logger is null)
                return;

            _logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            _logger?.LogCaught(ex, LogLevel.Warning);

            // Failures that arrive after cancellation are logged but not reported.
            if (cancellationToken.IsCancellationRequested)
                return;

            _onError(ex, cancellationToken);
        }
    }

    private void Cancel()
    {
        _stream?.Cancel();

        _stream?.Dispose();

        _stream = null;
    }
}
