/*
 * Connects to TWS or IB Gateway and turns its message stream into async calls. Each request gets
 * an id from NextRequestId and a handler in _requests before it is sent, and OnMessage routes
 * incoming fields by message id, then by request id, to that handler. Answers without a request id
 * are matched in other ways: first-in first-out waiter queues, the shared position listeners, the
 * single open-orders handler, or modification waiters keyed by order id. OnClosed fails every
 * pending waiter and handler with one IOException, and order calls require the exact protocol
 * version in OrderProtocolVersion.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using IBKR.Net.Client;
using IBKR.Net.Protocol;
using IBKR.Net.Transport;

namespace IBKR.Net;

/// <summary>An async client for Interactive Brokers' TWS socket API.</summary>
public sealed partial class IbkrClient : IAsyncDisposable
{
    /// <summary>
    /// The connection that every request goes through; its MessageReceived and Closed events drive
    /// OnMessage and OnClosed.
    /// </summary>
    private readonly TwsConnection _connection;
    private readonly Lock _positionsLock = new();
    /// <summary>
    /// Handlers of every running GetPositionsAsync and SubscribePositionsAsync call; the list is
    /// read and changed only under _positionsLock.
    /// </summary>
    private readonly List<IRequestHandler> _positionListeners = [];
    /// <summary>
    /// Handlers keyed by request id. Placed orders are keyed the same way, because their request id
    /// is used as the order id. An entry is removed when its request ends, fails or the connection
    /// closes.
    /// </summary>
    private readonly ConcurrentDictionary<int, IRequestHandler> _requests = new();
    /// <summary>
    /// Completed when TWS announces its next valid id, and ConnectAsync waits on it. Continuations
    /// run asynchronously, so awaiting callers do not run on the thread that completes it.
    /// </summary>
    private readonly TaskCompletionSource _ready = new(TaskCreationOptions.RunContinuationsAsynchronously);
    /// <summary>
    /// Callers of GetServerTimeAsync in request order; each answer goes to the oldest waiter that
    /// still accepts a result.
    /// </summary>
    private readonly ConcurrentQueue<TaskCompletionSource<DateTimeOffset>> _serverTimeWaiters = new();
    /// <summary>
    /// Same first-in first-out matching, for GetMarketDepthExchangesAsync.
    /// </summary>
    private readonly ConcurrentQueue<TaskCompletionSource<IReadOnlyList<MarketDepthExchange>>> _depthExchangeWaiters = new();
    /// <summary>
    /// Same first-in first-out matching, for GetNewsProvidersAsync.
    /// </summary>
    private readonly ConcurrentQueue<TaskCompletionSource<IReadOnlyList<NewsProvider>>> _newsProviderWaiters = new();
    /// <summary>
    /// Lets one GetOpenOrdersAsync run at a time, so _openOrders holds at most one handler.
    /// </summary>
    private readonly SemaphoreSlim _openOrdersGate = new(1, 1);
    /// <summary>
    /// Pending ModifyOrderAsync answers keyed by order id, with at most one per order because
    /// ModifyOrderAsync uses TryAdd.
    /// </summary>
    private readonly ConcurrentDictionary<int, TaskCompletionSource> _modifications = new();
    /// <summary>
    /// Last request id handed out; it is changed only through Interlocked calls in NextRequestId
    /// and OnNextValidId.
    /// </summary>
    private int _lastRequestId;
    /// <summary>
    /// Handler of the running GetOpenOrdersAsync, or null. It is volatile because the reading
    /// thread reads it while a caller sets and clears it.
    /// </summary>
    private volatile OpenOrdersHandler? _openOrders;

    /// <summary>
    /// Replaced by each managed accounts message; it stays empty until the first one arrives.
    /// </summary>
    public IReadOnlyList<string> ManagedAccounts { get; private set; } = Array.Empty<string>();

    private IbkrClient(TwsConnection connection)
    {
        _connection = connection;
        // The handlers are attached before reading starts, so no message arrives before there is a
        // handler for it.
        connection.MessageReceived += OnMessage;
        connection.Closed += OnClosed;
        connection.StartReading();
    }

    /// <summary>
    /// Maximum number of ticks Interactive Brokers returns per historical tick request.
    /// </summary>
    public const int MaxHistoricalTicks = 1000;

    /// <summary>
    /// The protocol version orders are encoded for.
    /// </summary>
    public const int OrderProtocolVersion = 178;

    /// <summary>
    /// Negotiated server version.
    /// </summary>
    public int ServerVersion => _connection.ServerVersion;

    /// <summary>
    /// TWS's connection time.
    /// </summary>
    public string ConnectionTime => _connection.ConnectionTime;

    /// <summary>True while the connection to TWS / IB Gateway is open.</summary>
    public bool IsConnected => _connection.IsConnected;

    /// <summary>Raised when the connection to TWS / IB Gateway is lost.</summary>
    public event Action<Exception?>? Disconnected;

    /// <summary>
    /// Raised for notices that no request claims, and for notices about placed orders.
    /// </summary>
    public event Action<IbkrNotice>? Notice;

    /// <summary>
    /// Opens the connection, then waits up to options.ConnectTimeout for TWS to announce its next
    /// valid id. A timeout, cancellation or lost connection disposes the client and rethrows, so a
    /// client is returned only once _ready has completed.
    /// </summary>
    public static async Task<IbkrClient> ConnectAsync(IbkrClientOptions options,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(options);
        var connection = await TwsConnection.ConnectAsync(options, cancellationToken)
            .ConfigureAwait(false);
        var client = new IbkrClient(connection);

        try
        {
            // WaitAsync throws TimeoutException when ConnectTimeout passes first. OnClosed faults
            // _ready with an IOException if the connection drops before the id arrives.
            await client._ready.Task
                .WaitAsync(options.ConnectTimeout, cancellationToken)
                .ConfigureAwait(false);
            return client;
        }
        catch
        {
            await client.DisposeAsync().ConfigureAwait(false);
            throw;
        }
    }

    /// <summary>The broker's current time.</summary>
    public async Task<DateTimeOffset> GetServerTimeAsync(
        CancellationToken cancellationToken = default)
    {
        // The request is sent without an id, so the waiter is queued and matched to answers in the
        // order they arrive.
        var waiter = new TaskCompletionSource<DateTimeOffset>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // Cancellation only cancels this task. The waiter stays queued and is passed over when an
        // answer arrives, because its TrySetResult fails.
        await using var registration = cancellationToken.Register(
            () => waiter.TrySetCanceled()).ConfigureAwait(false);

        // The waiter is queued before sending, so an answer that comes back at once finds it.
        _serverTimeWaiters.Enqueue(waiter);
        try
        {
            await _connection.SendAsync(["49", "1"], cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // A failed send faults the waiter instead of throwing, so the await below reports the
            // error. The faulted waiter stays queued and is skipped like a cancelled one.
            waiter.TrySetException(ex);
        }
        return await waiter.Task.ConfigureAwait(false);
    }

    public ValueTask DisposeAsync() => _connection.DisposeAsync();

    /// <summary>
    /// Ids start at 1 and rise by one per call, even across threads; OnNextValidId can only raise
    /// the base.
    /// </summary>
    private int NextRequestId() => Interlocked.Increment(ref _lastRequestId);

    /// <summary>
    /// Runs a request whose answers are decoded into a list. endMessageId is handed to
    /// CollectHandler as the message id that ends the list.
    /// </summary>
    private async Task<IReadOnlyList<T>> CollectAsync<T>(
        Func<int, RequestBuilder> request,
        Func<string[], IEnumerable<T>?> decode,
        string endMessageId,
        CancellationToken cancellationToken)
    {
        var handler = new CollectHandler<T>(decode, endMessageId);
        return await RequestAsync(request, handler, handler.Result, cancellationToken)
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Registers the handler under a fresh id before sending, so answers that follow the send are
    /// routed to it, then waits for the result. The finally removes the registration after success,
    /// error or cancellation; no cancel message is sent to TWS.
    /// </summary>
    private async Task<T> RequestAsync<T>(
        Func<int, RequestBuilder> request,
        IRequestHandler handler,
        Task<T> result,
        CancellationToken cancellationToken)
    {
        var id = NextRequestId();
        _requests[id] = handler;

        try
        {
            // request writes the same id into the message, so the id sent to TWS and the key in
            // _requests match.
            await _connection.SendAsync(request(id).Build(), cancellationToken)
                .ConfigureAwait(false);
            return await result.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            _requests.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Adapts a decoder that returns one value or null to the list form that StreamManyAsync takes;
    /// a null still means the message yields no value.
    /// </summary>
    private IAsyncEnumerable<T> StreamAsync<T>(
        Func<int, RequestBuilder> request,
        Func<int, RequestBuilder> cancel,
        Func<string[], T?> decode,
        CancellationToken cancellationToken) where T : class =>
        StreamManyAsync<T>(request, cancel,
            fields => decode(fields) is { } value ? [value] : null,
            cancellationToken);

    /// <summary>
    /// Registers a StreamHandler under a fresh id, sends the request and yields values as the
    /// handler's channel reader delivers them. The finally runs whenever the enumeration ends,
    /// whether by break, cancellation or error.
    /// </summary>
    private async IAsyncEnumerable<T> StreamManyAsync<T>(
        Func<int, RequestBuilder> request,
        Func<int, RequestBuilder> cancel,
        Func<string[], IEnumerable<T>?> decode,
        [EnumeratorCancellation] CancellationToken cancellationToken) where T : class
    {
        var id = NextRequestId();
        var handler = new StreamHandler<T>(decode);
        _requests[id] = handler;

        try
        {
            await _connection.SendAsync(request(id).Build(), cancellationToken)
                .ConfigureAwait(false);
            // ReadAllAsync ends when the handler completes its channel and throws
            // OperationCanceledException when cancellationToken fires.
            await foreach (var value in handler.Reader.ReadAllAsync(cancellationToken)
                               .ConfigureAwait(false))
            {
                yield return value;
            }
        }
        finally
        {
            // Best effort: a reset connection must not mask the original exception.
            if (_requests.TryRemove(id, out _) && IsConnected)
            {
                // The cancel is sent only when this call removed the entry itself. If OnError or
                // OnClosed removed it first, no cancel goes out.
                await SendQuietlyAsync(cancel(id)).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Sends with CancellationToken.None, so a cancel still goes out after the caller's token has
    /// fired. An IOException from a dropped connection is swallowed; other exceptions propagate.
    /// </summary>
    private async Task SendQuietlyAsync(RequestBuilder request)
    {
        try
        {
            await _connection.SendAsync(request.Build(), CancellationToken.None).ConfigureAwait(false);
        }
        catch (IOException)
        {
            // The connection is gone too.
        }
    }

    /// <summary>
    /// Dispatches on the message id in fields[0]. Session-wide answers update their own state, and
    /// order messages go to several consumers. Every other type reaches a request handler only
    /// through the request id that IncomingMessageIds locates.
    /// </summary>
    private void OnMessage(string[] fields)
    {
        switch (fields[0])
        {
            case "4":
                OnError(Decoders.Error(fields));
                break;
            case "15":
                ManagedAccounts = Decoders.ManagedAccounts(fields);
                break;
            case "9":
                // OnNextValidId runs before _ready completes, so ids issued once ConnectAsync
                // returns are at least the announced id.
                OnNextValidId(fields);
                _ready.TrySetResult();
                break;
            // A shorter message falls through to the default branch. The time is in Unix seconds
            // and goes to the oldest waiter that accepts it. For example, with waiters A
            // (cancelled) and B queued, A's TrySetResult fails, B gets the time, and the loop
            // stops, leaving later waiters for later answers.
            case "49" when fields.Length >= 3:
            {
                var time = DateTimeOffset.FromUnixTimeSeconds(
                    long.Parse(fields[2], System.Globalization.CultureInfo.InvariantCulture));
                while (_serverTimeWaiters.TryDequeue(out var waiter)
                       && !waiter.TrySetResult(time)) { }
                break;
            }
            case "85":
                OnNewsProviders(fields);
                break;
            case "80":
                OnMarketDepthExchanges(fields);
                break;
            // Both 61 entries and 62 end messages go to every position listener; each handler's
            // decoder and end id decide what they mean.
            case "61" or "62":
                OnPositionMessage(fields);
                break;
            // Order descriptions go to the same three consumers as status messages below.
            case "5":
                OnModificationAnswer(fields);
                _openOrders?.OnMessage(fields);
                OnOrderMessage(fields);
                break;
            // The open-orders end message is passed only to a running GetOpenOrdersAsync.
            case "53":
                _openOrders?.OnMessage(fields);
                break;
            case "3":
                // Status messages settle a pending modification, feed a running open-orders
                // request and reach the placed order's status stream.
                OnModificationAnswer(fields);
                _openOrders?.OnMessage(fields);
                OnOrderMessage(fields);
                break;
            // Execution messages go to every registered ExecutionsHandler without any request id
            // lookup, so two concurrent GetExecutionsAsync calls both receive them.
            case "59":
                foreach (var request in _requests.Values)
                {
                    if (request is ExecutionsHandler executions)
                    {
                        executions.OnMessage(fields);
                    }
                }
                break;
            default:
                // RequestIdIndex gives the position of the request id for this message type, or
                // null. The message is dropped when that field is missing, is not an integer, or
                // has no registered handler, as happens after the request has finished.
                if (IncomingMessageIds.RequestIdIndex(fields[0]) is { } index
                    && index < fields.Length
                    && int.TryParse(fields[index],
                        System.Globalization.CultureInfo.InvariantCulture,
                        out var requestId)
                    && _requests.TryGetValue(requestId, out var handler))
                {
                    handler.OnMessage(fields);
                }
                break;
        }
    }

    /// <summary>
    /// Routes an error notice in a fixed order. It goes first to Notice for a placed order, then to
    /// a pending modification, then to the request it names, which is removed and failed. Anything
    /// left over goes to Notice.
    /// </summary>
    private void OnError(IbkrNotice notice)
    {
        // An order notice for a placed order must not end that order's stream: routing it
        // by id would remove the order's handler.
        if (ErrorCodes.IsOrderNotice(notice.Code)
            && _requests.TryGetValue(notice.RequestId, out var orderRequest)
            && orderRequest is OrderHandler)
        {
            Notice?.Invoke(notice);
            return;
        }
        // Informational codes and order notices never fail a modification here. Any other error
        // whose id matches a pending modification settles it, and routing stops.
        if (notice.RequestId > 0 && !ErrorCodes.IsInformational(notice.Code)
            && !ErrorCodes.IsOrderNotice(notice.Code) && OnModificationError(notice))
        {
            return;
        }
        // Only a non-informational error with a positive id ends a request. Removing the handler
        // before failing it keeps later messages with that id from reaching it, and
        // StreamManyAsync then sends no cancel.
        if (notice.RequestId > 0 && !ErrorCodes.IsInformational(notice.Code)
            && _requests.TryRemove(notice.RequestId, out var handler))
        {
            handler.OnError(new IbkrException(notice.RequestId, notice.Code, notice.Message));
            return;
        }

        Notice?.Invoke(notice);
    }

    /// <summary>
    /// Fails everything that waits on the connection with one IOException wrapping the cause:
    /// connect, the waiter queues, each request handler, position listeners, the open-orders
    /// request and modifications. Disconnected is raised last, with the unwrapped cause, which may
    /// be null.
    /// </summary>
    private void OnClosed(Exception? error)
    {
        var wrapped = new IOException("The connection to TWS / IB Gateway closed.", error);
        _ready.TrySetException(wrapped);
        while (_serverTimeWaiters.TryDequeue(out var waiter))
        {
            waiter.TrySetException(wrapped);
        }
        OnNewsProvidersClosed(wrapped);
        OnMarketDepthExchangesClosed(wrapped);
        // Each handler is removed before it is closed, so a StreamManyAsync finally that runs
        // afterwards sends no cancel. TryRemove also keeps a handler from being closed twice when
        // another thread removes it first.
        foreach (var id in _requests.Keys)
        {
            if (_requests.TryRemove(id, out var handler))
            {
                handler.OnClosed(wrapped);
            }
        }
        OnPositionsClosed(wrapped);
        _openOrders?.OnClosed(wrapped);
        OnModificationsClosed(wrapped);
        Disconnected?.Invoke(error);
    }

    /// <summary>
    /// Tick-by-tick history: trades, quotes or midpoints. Without <paramref name="start"/>
    /// and <paramref name="end"/>, the range ends now.
    /// </summary>
    /// <param name="numberOfTicks">Between 1 and <see cref="MaxHistoricalTicks"/>.</param>
    public Task<IReadOnlyList<TickByTick>> GetHistoricalTicksAsync(
        Contract contract,
        HistoricalTickType whatToShow,
        int numberOfTicks,
        DateTimeOffset? start = null,
        DateTimeOffset? end = null,
        bool useRegularTradingHours = false,
        bool ignoreSize = false,
        CancellationToken cancellationToken = default)
    {
        // The tick count must lie between 1 and MaxHistoricalTicks, so 0 or 1001 throws
        // ArgumentOutOfRangeException.
        ArgumentOutOfRangeException.ThrowIfLessThan(numberOfTicks, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(numberOfTicks, MaxHistoricalTicks);
        // With neither bound given, the range ends now and the start is sent empty. With only one
        // bound given, the other stays empty.
        if (start is null && end is null)
        {
            end = DateTimeOffset.UtcNow;
        }

        // The expected answer id depends on the tick type, for example 97 for BidAsk, and is
        // passed below as the end message id; the request itself is always message 96.
        var (messageId, whatToShowText) = whatToShow switch
        {
            HistoricalTickType.Trades => ("98", "TRADES"),
            HistoricalTickType.BidAsk => ("97", "BID_ASK"),
            HistoricalTickType.MidPoint => ("96", "MIDPOINT"),
            _ => throw new ArgumentOutOfRangeException(nameof(whatToShow)),
        };

        // The decoder accepts all three historical tick messages, and trade ticks are decoded with
        // the AllLast type.
        return CollectAsync<TickByTick>(
            id => new RequestBuilder("96").Add(id)
                .AddContract(contract)
                .Add(false)
                .Add(FormatTickTime(start))
                .Add(FormatTickTime(end))
                .Add(numberOfTicks)
                .Add(whatToShowText)
                .Add(useRegularTradingHours)
                .Add(ignoreSize)
                .Add(string.Empty),
            fields => fields[0] switch
            {
                "98" => Decoders.HistoricalTicksLast(fields, TickByTickType.AllLast),
                "97" => Decoders.HistoricalTicksBidAsk(fields),
                "96" => Decoders.HistoricalTicksMidPoint(fields),
                _ => null,
            },
            messageId,
            cancellationToken);
    }

    /// <summary>
    /// Converts to UTC before formatting, so a time with any offset is sent as the same instant
    /// with a UTC suffix; null gives an empty field.
    /// </summary>
    private static string FormatTickTime(DateTimeOffset? time) =>
        time is { } value
            ? value.UtcDateTime.ToString("yyyyMMdd HH:mm:ss",
                  System.Globalization.CultureInfo.InvariantCulture) + " UTC"
            : string.Empty;

    /// <summary>
    /// Switches subsequent quotes between live and delayed data.
    /// </summary>
    public Task SetMarketDataTypeAsync(
        MarketDataType type,
        CancellationToken cancellationToken = default) =>
        _connection.SendAsync(
            new RequestBuilder("59")
                .Add(1)
                .Add((int)type)
                .Build(),
            cancellationToken);

    /// <summary>
    /// Streams price, size, generic, string and option computation ticks for
    /// <paramref name="contract"/>.
    /// </summary>
    public IAsyncEnumerable<MarketDataTick> SubscribeMarketDataAsync(
        Contract contract,
        string genericTicks = "",
        CancellationToken cancellationToken = default) =>
        StreamAsync<MarketDataTick>(
            id => new RequestBuilder("1").Add(11).Add(id)
                .AddContract(contract)
                .Add(false)              // combo legs
                .Add(genericTicks)
                .Add(false)              // snapshot
                .Add(false)              // regulatory snapshot
                .Add(string.Empty),      // market data options
            id => new RequestBuilder("2").Add(1).Add(id),
            DecodeTick,
            cancellationToken);

    /// <summary>
    /// A one-off snapshot of <paramref name="contract"/>'s ticks, collected until TWS ends
    /// the snapshot.
    /// </summary>
    public async Task<IReadOnlyList<MarketDataTick>> GetMarketDataSnapshotAsync(
        Contract contract,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contract);

        // The handler is registered before sending, as in RequestAsync. The snapshot flag is true,
        // and message 57 is the CollectHandler end id.
        var id = NextRequestId();
        var handler = new CollectHandler<MarketDataTick>(
            fields => DecodeTick(fields) is { } tick ? [tick] : null,
            "57");
        _requests[id] = handler;

        try
        {
            await _connection.SendAsync(
                    new RequestBuilder("1").Add(11).Add(id)
                        .AddContract(contract)
                        .Add(false)              // combo legs
                        .Add(string.Empty)       // generic ticks
                        .Add(true)               // snapshot
                        .Add(false)              // regulatory snapshot
                        .Add(string.Empty)       // market data options
                        .Build(),
                    cancellationToken)
                .ConfigureAwait(false);
            return await handler.Result.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException) when (_requests.ContainsKey(id) && IsConnected)
        {
            // Cancelling while the request is still registered and the connection is up sends
            // cancel message 2 for this id; the cancellation exception then propagates.
            await SendQuietlyAsync(
                    new RequestBuilder("2").Add(1).Add(id))
                .ConfigureAwait(false);
            throw;
        }
        finally
        {
            // Removes the entry on every path, including when an error has already removed it.
            _requests.TryRemove(id, out _);
        }
    }

    /// <summary>
    /// Maps the five tick message ids to decoders; any other id gives null and so yields no tick.
    /// </summary>
    private static MarketDataTick? DecodeTick(string[] fields) => fields[0] switch
    {
        "1" => Decoders.TickPrice(fields),
        "2" => Decoders.TickSize(fields),
        "45" => Decoders.TickGeneric(fields),
        "46" => Decoders.TickString(fields),
        "21" => Decoders.TickOptionComputation(fields),
        _ => null,
    };

    /// <summary>
    /// Historical bars of <paramref name="contract"/> over <paramref name="duration"/>, in
    /// bars of <paramref name="barSize"/>.
    /// </summary>
    public async Task<IReadOnlyList<Bar>> GetHistoricalBarsAsync(
        Contract contract,
        string duration,
        string barSize,
        string whatToShow = "TRADES",
        bool useRegularTradingHours = true,
        string endDateTime = "",
        CancellationToken cancellationToken = default) =>
        await CollectAsync<Bar>(
            id => new RequestBuilder("20").Add(id)
                .AddContract(contract)
                .Add(false)
                .Add(endDateTime)
                .Add(barSize)
                .Add(duration)
                .Add(useRegularTradingHours)
                .Add(whatToShow)
                .Add(2)
                .Add(false)
                .Add(string.Empty),
            fields => fields[0] == "17" ? Decoders.HistoricalData(fields) : null,
            "17",
            cancellationToken).ConfigureAwait(false);

    /// <summary>
    /// TWS's live five-second bars for <paramref name="contract"/>; historical bars come from
    /// <see cref="GetHistoricalBarsAsync"/>.
    /// </summary>
    public IAsyncEnumerable<Bar> SubscribeRealtimeBarsAsync(
        Contract contract,
        string whatToShow = "TRADES",
        bool useRegularTradingHours = true,
        CancellationToken cancellationToken = default) =>
        StreamAsync<Bar>(
            id => new RequestBuilder("50").Add(3).Add(id)
                .AddContract(contract)
                .Add(5)
                .Add(whatToShow)
                .Add(useRegularTradingHours)
                .Add(string.Empty),
            id => new RequestBuilder("51").Add(1).Add(id),
            fields => fields[0] switch
            {
                "50" => Decoders.RealTimeBar(fields),
                _ => null,
            },
            cancellationToken);

    /// <summary>
    /// Streams the order book updates of <paramref name="contract"/>.
    /// </summary>
    public IAsyncEnumerable<MarketDepthUpdate> SubscribeMarketDepthAsync(
        Contract contract,
        int rows,
        bool isSmartDepth = false,
        CancellationToken cancellationToken = default) =>
        StreamAsync<MarketDepthUpdate>(
            id => new RequestBuilder("10").Add(5).Add(id)
                .AddContract(contract)
                .Add(rows)
                .Add(isSmartDepth)
                .Add(string.Empty),
            id => new RequestBuilder("11").Add(1).Add(id)
                .Add(isSmartDepth),
            fields => fields[0] switch
            {
                "12" => Decoders.MarketDepth(fields),
                "13" => Decoders.MarketDepthL2(fields),
                _ => null,
            },
            cancellationToken);

    /// <summary>
    /// Lists the exchanges that offer market depth.
    /// </summary>
    public async Task<IReadOnlyList<MarketDepthExchange>> GetMarketDepthExchangesAsync(
        CancellationToken cancellationToken = default)
    {
        // Same queue matching as GetServerTimeAsync, because the 82 request carries no id.
        var waiter = new TaskCompletionSource<IReadOnlyList<MarketDepthExchange>>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        await using var registration = cancellationToken.Register(
            () => waiter.TrySetCanceled()).ConfigureAwait(false);

        _depthExchangeWaiters.Enqueue(waiter);
        try
        {
            await _connection.SendAsync(["82"], cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            waiter.TrySetException(ex);
        }
        return await waiter.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Decodes once and hands the list to the oldest waiter that still accepts it; cancelled or
    /// faulted waiters are dropped along the way.
    /// </summary>
    private void OnMarketDepthExchanges(string[] fields)
    {
        var exchanges = Decoders.MarketDepthExchanges(fields);
        while (_depthExchangeWaiters.TryDequeue(out var waiter)
               && !waiter.TrySetResult(exchanges)) { }
    }

    /// <summary>
    /// Empties the queue, failing each waiter; TrySetException does nothing for waiters that were
    /// already cancelled.
    /// </summary>
    private void OnMarketDepthExchangesClosed(Exception error)
    {
        while (_depthExchangeWaiters.TryDequeue(out var waiter))
        {
            waiter.TrySetException(error);
        }
    }

    /// <summary>
    /// The news providers available to this account.
    /// </summary>
    public async Task<IReadOnlyList<NewsProvider>> GetNewsProvidersAsync(
        CancellationToken cancellationToken = default)
    {
        // Same queue matching as GetServerTimeAsync, because the 85 request carries no id.
        var waiter = new TaskCompletionSource<IReadOnlyList<NewsProvider>>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        await using var registration = cancellationToken.Register(
            () => waiter.TrySetCanceled()).ConfigureAwait(false);

        _newsProviderWaiters.Enqueue(waiter);
        try
        {
            await _connection.SendAsync(["85"], cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            waiter.TrySetException(ex);
        }
        return await waiter.Task.ConfigureAwait(false);
    }

    /// <summary>
    /// Historical news headlines for <paramref name="conId"/> from
    /// <paramref name="providerCodes"/>, at most <paramref name="maxResults"/>, and whether
    /// more are available.
    /// </summary>
    public async Task<HistoricalNews> GetHistoricalNewsAsync(
        int conId,
        IEnumerable<string> providerCodes,
        int maxResults,
        DateTimeOffset? before = null,
        CancellationToken cancellationToken = default)
    {
        // Captured by the decoder closure below and read once CollectAsync has returned.
        var hasMore = false;
        // Provider codes are joined with '+', so A and B become A+B. before is sent through
        // FormatNewsTime.
        IReadOnlyList<NewsHeadline> headlines = await CollectAsync<NewsHeadline>(
            id => new RequestBuilder("86").Add(id)
                .Add(conId)
                .Add(string.Join('+', providerCodes))
                .Add(FormatNewsTime(before))
                .Add(string.Empty)
                .Add(maxResults)
                .Add(string.Empty),
            fields =>
            {
                // The end message carries the has-more flag and decodes to no headline.
                if (fields[0] == "87")
                {
                    hasMore = Decoders.HistoricalNewsEnd(fields);
                }
                return fields[0] == "86"
                    ? [Decoders.HistoricalNews(fields)]
                    : null;
            },
            "87",
            cancellationToken).ConfigureAwait(false);

        return new HistoricalNews(headlines, hasMore);
    }

    /// <summary>The text of one article from <see cref="GetHistoricalNewsAsync"/>.</summary>
    public async Task<NewsArticle> GetNewsArticleAsync(
        string providerCode,
        string articleId,
        CancellationToken cancellationToken = default)
    {
        var answers = await CollectAsync<NewsArticle>(
            id => new RequestBuilder("84").Add(id)
                .Add(providerCode)
                .Add(articleId)
                .Add(string.Empty),
            fields => fields[0] == "83"
                ? [Decoders.NewsArticle(fields)]
                : null,
            "83",
            cancellationToken).ConfigureAwait(false);

        // NewsArticle frames one answer and ends with it, unlike the list requests.
        return answers[0];
    }

    /// <summary>
    /// Streams the news headlines of <paramref name="contract"/>, optionally limited to
    /// <paramref name="providerCodes"/>.
    /// </summary>
    public IAsyncEnumerable<NewsHeadline> SubscribeNewsAsync(
        Contract contract,
        IEnumerable<string>? providerCodes = null,
        CancellationToken cancellationToken = default)
    {
        // Null or empty providerCodes give "mdoff,292"; codes A and B give "mdoff,292:A+B". The
        // result is sent as the generic tick list of a market data request.
        var selected = string.Join('+', providerCodes ?? []);
        var ticks = selected.Length == 0 ? "mdoff,292" : "mdoff,292:" + selected;

        // Only news tick messages with id 84 are decoded; other messages for this id yield
        // nothing.
        return StreamAsync<NewsHeadline>(
            id => new RequestBuilder("1").Add(11).Add(id)
                .AddContract(contract)
                .Add(false)          // combo legs
                .Add(ticks)
                .Add(false)          // snapshot
                .Add(false)          // regulatory snapshot
                .Add(string.Empty),  // market data options
            id => new RequestBuilder("2").Add(1).Add(id),
            fields => fields[0] == "84"
                ? Decoders.TickNews(fields)
                : null,
            cancellationToken);
    }

    /// <summary>
    /// The news contracts of a provider, one per symbol, for use with
    /// <see cref="SubscribeNewsAsync"/>.
    /// </summary>
    public async Task<IReadOnlyList<Contract>> GetBroadTapeContractsAsync(
        string providerCode,
        CancellationToken cancellationToken = default)
    {
        IReadOnlyList<ContractDetails> details = await GetContractDetailsAsync(
            new Contract { SecurityType = "NEWS", Exchange = providerCode },
            cancellationToken).ConfigureAwait(false);

        // Keeps only each detail's ConId and Symbol and sets type NEWS with the provider as
        // exchange, the form SubscribeNewsAsync sends.
        return [.. details.Select(detail => new Contract
        {
            ConId = detail.Contract.ConId,
            Symbol = detail.Contract.Symbol,
            SecurityType = "NEWS",
            Exchange = providerCode,
        })];
    }

    /// <summary>
    /// Decodes once and gives the list to the oldest waiter that still accepts it.
    /// </summary>
    private void OnNewsProviders(string[] fields)
    {
        var providers = Decoders.NewsProviders(fields);
        while (_newsProviderWaiters.TryDequeue(out var waiter)
               && !waiter.TrySetResult(providers)) { }
    }

    /// <summary>
    /// Empties the queue, failing each remaining waiter with the connection error.
    /// </summary>
    private void OnNewsProvidersClosed(Exception error)
    {
        while (_newsProviderWaiters.TryDequeue(out var waiter))
        {
            waiter.TrySetException(error);
        }
    }

    /// <summary>
    /// Null gives an empty field; other values are sent in UTC with a fixed .0 fraction of a
    /// second.
    /// </summary>
    private static string FormatNewsTime(DateTimeOffset? time) =>
        time?.UtcDateTime.ToString("yyyy-MM-dd HH:mm:ss.0",
            System.Globalization.CultureInfo.InvariantCulture)
        ?? string.Empty;

    /// <summary>
    /// Places an order for <paramref name="contract"/> under a new id. The returned
    /// <see cref="PlacedOrder.Statuses"/> stream delivers what TWS reports for it; use
    /// <see cref="CancelOrderAsync"/> to cancel it.
    /// </summary>
    public async Task<PlacedOrder> PlaceOrderAsync(
        Contract contract,
        Order order,
        CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(contract);
        ArgumentNullException.ThrowIfNull(order);
        // Throws unless the server version equals OrderProtocolVersion exactly.
        EnsureOrderVersion();

        // The request id doubles as the order id, and OnOrderMessage finds this handler by the
        // order id in fields[1].
        var id = NextRequestId();
        // The callback removes this order's entry from _requests when the handler invokes it.
        var handler = new OrderHandler(() => _requests.TryRemove(id, out _));
        _requests[id] = handler;

        try
        {
            await _connection.SendAsync(
                    OrderEncoder.PlaceOrder(id, contract, order),
                    cancellationToken)
                .ConfigureAwait(false);
        }
        catch
        {
            // A failed send removes the handler, so no entry remains for an order whose message
            // was not sent.
            _requests.TryRemove(id, out _);
            throw;
        }
        // Returns once the order message is sent, without waiting for TWS; Statuses reads the
        // handler's channel.
        return new PlacedOrder(id, handler.Reader.ReadAllAsync());
    }

    /// <summary>
    /// Modifies a live order by sending it again under its id, and waits for TWS's first
    /// answer.
    /// </summary>
    public async Task ModifyOrderAsync(
        int orderId,
        Contract contract,
        Order order,
        CancellationToken cancellationToken = default)
    {
        // Request ids, and so order ids, start at 1, so zero or negative ids are rejected.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(orderId);
        ArgumentNullException.ThrowIfNull(contract);
        ArgumentNullException.ThrowIfNull(order);
        EnsureOrderVersion();

        // Waiting for IB's answer turns a rejection into this method's error.
        var answer = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // A second modification of the same order while one is still waiting throws at once.
        if (!_modifications.TryAdd(orderId, answer))
        {
            throw new InvalidOperationException(
                $"Order {orderId} has a modification waiting for IB's answer.");
        }
        try
        {
            await _connection.SendAsync(
                OrderEncoder.PlaceOrder(orderId, contract, order), cancellationToken)
                .ConfigureAwait(false);
            // Completes when OnModificationAnswer sees a status or description for the order. It
            // fails with IbkrException through OnModificationError, or with the connection error
            // from OnModificationsClosed.
            await answer.Task.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Removes the entry only if it still holds this call's answer, so a newer modification
            // of the same order that was added after the answer arrived keeps its entry.
            _modifications.TryRemove(new KeyValuePair<int, TaskCompletionSource>(orderId, answer));
        }
    }

    /// <summary>
    /// Asks TWS to cancel an order.
    /// </summary>
    public Task CancelOrderAsync(int orderId, CancellationToken cancellationToken = default)
    {
        // Cancel requests need the same exact protocol version as orders. The task completes once
        // the message is sent.
        EnsureOrderVersion();
        return _connection.SendAsync(OrderEncoder.CancelOrder(orderId), cancellationToken);
    }

    /// <summary>
    /// All open orders TWS reports.
    /// </summary>
    public async Task<IReadOnlyList<OpenOrder>> GetOpenOrdersAsync(
        CancellationToken cancellationToken = default)
    {
        // One open orders request at a time: their answers carry no request id.
        await _openOrdersGate.WaitAsync(cancellationToken).ConfigureAwait(false);
        // Set only after entering the gate. OnMessage feeds it open order, status and end
        // messages.
        var handler = new OpenOrdersHandler();
        _openOrders = handler;

        try
        {
            await _connection.SendAsync(
                    new RequestBuilder("16").Add(1).Build(),
                    cancellationToken)
                .ConfigureAwait(false);
            return await handler.Result.WaitAsync(cancellationToken).ConfigureAwait(false);
        }
        finally
        {
            // Cleared before the gate opens, so the next call's messages go only to its own
            // handler.
            _openOrders = null;
            _openOrdersGate.Release();
        }
    }

    /// <summary>
    /// The executions TWS reports, unfiltered.
    /// </summary>
    public Task<IReadOnlyList<Execution>> GetExecutionsAsync(
        CancellationToken cancellationToken = default)
    {
        // RequestAsync registers the handler under a request id, and it also receives every 59
        // message through the broadcast in OnMessage.
        var handler = new ExecutionsHandler();
        return RequestAsync(
            id => new RequestBuilder("7").Add(3).Add(id)
                .Add(0)          // filter: clientId
                .Add(string.Empty) // accountCode
                .Add(string.Empty) // time
                .Add(string.Empty) // symbol
                .Add(string.Empty) // secType
                .Add(string.Empty) // exchange
                .Add(string.Empty), // side
            handler,
            handler.Result,
            cancellationToken);
    }

    // TWS answers a modification with the order's status and then its description, or with
    // an error. Only the first answer to a request settles it; later ones are updates on
    // PlacedOrder.Statuses.
    private void OnModificationAnswer(string[] fields)
    {
        // Reads fields[1] as the order id. A message for an order with no pending modification
        // changes nothing, and only the first message settles a modification because TryRemove
        // succeeds once.
        if (fields.Length > 1
            && int.TryParse(fields[1], System.Globalization.CultureInfo.InvariantCulture, out var orderId)
            && _modifications.TryRemove(orderId, out var answer))
        {
            answer.TrySetResult();
        }
    }

    /// <summary>
    /// Forwards the message only when fields[1] names an id registered with an OrderHandler; other
    /// handler types under that id are left alone.
    /// </summary>
    private void OnOrderMessage(string[] fields)
    {
        if (fields.Length > 1
            && int.TryParse(fields[1], System.Globalization.CultureInfo.InvariantCulture, out var orderId)
            && _requests.TryGetValue(orderId, out var handler) && handler is OrderHandler)
        {
            handler.OnMessage(fields);
        }
    }

    /// <summary>
    /// Fails the pending modification whose order id equals the notice's request id, and returns
    /// false when none is waiting so that OnError keeps routing.
    /// </summary>
    private bool OnModificationError(IbkrNotice notice)
    {
        if (!_modifications.TryRemove(notice.RequestId, out var answer))
        {
            return false;
        }

        answer.TrySetException(
            new IbkrException(notice.RequestId, notice.Code, notice.Message));
        return true;
    }

    /// <summary>
    /// Removes each pending modification and fails it with the connection error; TryRemove skips
    /// entries another thread removed first.
    /// </summary>
    private void OnModificationsClosed(Exception error)
    {
        foreach (var orderId in _modifications.Keys)
        {
            if (_modifications.TryRemove(orderId, out var answer))
            {
                answer.TrySetException(error);
            }
        }
    }

    /// <summary>
    /// Requires an exact match, so a server at 177 or 179 throws NotSupportedException.
    /// </summary>
    private void EnsureOrderVersion()
    {
        if (ServerVersion != OrderProtocolVersion)
        {
            throw new NotSupportedException(
                $"Orders need a connection at protocol version {OrderProtocolVersion} (this " +
                $"one is {ServerVersion}); connect with MaxServerVersion = " +
                "OrderProtocolVersion.");
        }
    }

    /// <summary>
    /// Raises _lastRequestId to one below the announced id, so the next NextRequestId returns at
    /// least that id. For example, an announced 100 with the counter at 0 sets it to 99, and the
    /// next id is 100; with the counter at 150 nothing changes, and the next id is 151.
    /// </summary>
    private void OnNextValidId(string[] fields)
    {
        // Later request ids start no lower than the next valid id TWS announces.
        if (fields.Length >= 3
            && int.TryParse(fields[2], System.Globalization.CultureInfo.InvariantCulture, out var id))
        {
            int current;
            // The compare-and-swap retries if another thread issued an id between the read and the
            // swap, and it never lowers the counter.
            do
            {
                current = Volatile.Read(ref _lastRequestId);
                if (current >= id - 1)
                {
                    return;
                }
            }
            while (Interlocked.CompareExchange(ref _lastRequestId, id - 1, current) != current);
        }
    }
}
