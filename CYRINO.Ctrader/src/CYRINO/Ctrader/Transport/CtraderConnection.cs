using System.Collections.Concurrent;
using System.Diagnostics.Metrics;

using Google.Protobuf;

using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Telemetry;
using CYRINO.Contracts.Helpers;

using Microsoft.Extensions.Logging;

namespace CYRINO.Ctrader.Transport;

/// <summary>
/// One cTrader connection: frames with ClientMsgId are matched to their requests, heartbeats keep it alive,
/// and anything else is an event for the subscribers. <paramref name="general"/> throttles ordinary
/// requests, <paramref name="historical"/> the historical ones.
/// </summary>
internal sealed class CtraderConnection(
    Stream stream,
    TimeProvider time,
    RequestThrottle general,
    RequestThrottle historical,
    ILogger logger,
    TimeSpan? requestTimeout = null) : IAsyncDisposable
{
    // Keyed by the payload's numeric type, so the counter names are built once per type.
    private static readonly ConcurrentDictionary<uint, string> TelemetrySources = new();

    // Defaults to the connector-wide request timeout.
    private readonly TimeSpan _requestTimeout = requestTimeout ?? CtraderConstants.RequestTimeout;

    // Frame I/O:
    // reads are sequential (the read loop) and writes serialize under _write.
    private readonly Stream _stream = stream;
    /// <summary>
    /// One writer at a time: a frame is more than one write, and two at once would corrupt the
    /// stream.
    /// </summary>
    private readonly SemaphoreSlim _write = new(1, 1);
    private ITimer? _heartbeat;
    private Task? _reader;
    /// <summary>
    /// 0 while open, 1 once Close has run; set only by Interlocked.Exchange.
    /// </summary>
    private int _closed;

    private readonly TimeProvider _time = time;
    private readonly RequestThrottle _general = general;
    private readonly RequestThrottle _historical = historical;
    private readonly ILogger _logger = logger;
    private readonly CancellationTokenSource _closing = new();
    /// <summary>
    /// Keyed by the ClientMsgId sent with the request; an entry lives only while its request waits.
    /// </summary>
    private readonly ConcurrentDictionary<string, TaskCompletionSource<IMessage>> _pending = new();
    private long _nextId;

    /// <summary>Event payloads and anything no outstanding request claimed. Called on the read loop.</summary>
    public event Action<IMessage>? MessageReceived;

    /// <summary>Called once when the connection stops: EOF, a read failure, or disposal with null.</summary>
    public event Action<Exception?>? Closed;

    /// <summary>
    /// Volatile read, as Close sets the flag from the read loop or a disposing thread.
    /// </summary>
    public bool IsOpen => Volatile.Read(ref _closed) == 0;

    /// <summary>Begin reading and the application heartbeat. Call once, after the consumers are attached.</summary>
    public void Start()
    {
        // Reading starts before the heartbeat so an early error still closes the connection.
        _reader = Task.Run(ReadLoopAsync);
        _heartbeat = _time.CreateTimer(
          _ => { _ = SendHeartbeatAsync(); },
          null,
          CtraderConstants.HeartbeatInterval,
          CtraderConstants.HeartbeatInterval);
    }

    /// <summary>Send a request and await its answer — the ERROR_RES answer arrives as the error it names.</summary>
    public async Task<IMessage> RequestAsync(IMessage request, bool historical = false, CancellationToken cancellationToken = default)
    {
        // A quick check only; a close after it still fails the request through _closing.
        if (!IsOpen)
        {
            throw new IOException("The cTrader connection is closed.");
        }

        // The throttle slot is spent before the id is made, so a cancel here leaves nothing
        // pending.
        await (historical ? _historical : _general).WaitAsync(cancellationToken);

        // Unique per connection; "lt1", "lt2", and so on, formatted the same under any culture.
        var id = "lt" + Interlocked.Increment(ref _nextId).ToString(System.Globalization.CultureInfo.InvariantCulture);
        // Continuations run off the read loop, so an awaiter can't stall frame dispatch.
        var answer = new TaskCompletionSource<IMessage>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Registered before the write so an answer that arrives at once still finds its waiter.
        _pending[id] = answer;

        // Bounded by the connection's own request timeout, and by _closing so a dropped connection fails the
        // request at once.
        using var timeout = new CancellationTokenSource(_requestTimeout, _time);
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token, _closing.Token);
        try
        {
            await WriteAsync(CtraderPayloads.Wrap(request, id), linked.Token);
            // Any of the three tokens ends the wait; the catches below tell which fired.
            return await answer.Task.WaitAsync(linked.Token);
        }
        catch (CtraderRequestException exception) when (exception.Code == CtraderErrors.BlockedPayloadType && exception.PayloadType is null)
        {
            // Only this connection knows which request it refused; whoever decodes the error alone can't see.
            throw new CtraderRequestException(exception.Code, null, exception.Kind, exception.RetryAfter, exception, request.Descriptor.Name);
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested)
        {
            // Checked before the closing case, so a timeout that coincides with a close reads as a
            // timeout.
            throw new TimeoutException($"cTrader didn't answer {request.Descriptor.Name} within {_requestTimeout.TotalSeconds:0} s.");
        }
        catch (OperationCanceledException) when (_closing.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
        {
            // A caller's own cancel stays an OperationCanceledException.
            throw new IOException("The cTrader connection closed.");
        }
        finally
        {
            // Runs on every path so an unanswered request never leaves a stale entry.
            _pending.TryRemove(id, out _);
        }
    }

    /// <summary>Send a request expecting a specific answer message; anything else is a protocol error.</summary>
    public async Task<T> RequestAsync<T>(IMessage request, bool historical = false, CancellationToken cancellationToken = default)
      where T : IMessage
    {
        if (await RequestAsync(request, historical, cancellationToken) is T answer)
        {
            return answer;
        }

        // An error answer has already thrown above, so this is a well-formed but wrong message
        // type.
        throw new InvalidDataException($"cTrader answered {request.Descriptor.Name} with an unexpected message.");
    }

    private async Task SendHeartbeatAsync()
    {
        try
        {
            // Heartbeats carry no id, so no answer is awaited.
            await WriteAsync(CtraderPayloads.Wrap(new ProtoHeartbeatEvent(), null), _closing.Token);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // A failed heartbeat is only logged; the read loop notices a dead connection.
            _logger.LogDebug(exception, "cTrader heartbeat not sent");
        }
    }

    // Serialized under the write lock: request and heartbeat frames must not interleave.
    private async Task WriteAsync(ProtoMessage message, CancellationToken cancellationToken)
    {
        await _write.WaitAsync(cancellationToken);
        try
        {
            await CtraderFrameCodec.WriteAsync(_stream, message, cancellationToken);
        }
        finally
        {
            _write.Release();
        }
    }

    private async Task ReadLoopAsync()
    {
        Exception? error = null;
        try
        {
            while (!_closing.IsCancellationRequested)
            {
                // Null means the stream ended cleanly.
                var frame = await CtraderFrameCodec.ReadAsync(_stream, _closing.Token);
                if (frame is null)
                {
                    break;
                }

                Dispatch(frame);
            }
        }
        catch (OperationCanceledException) when (_closing.IsCancellationRequested)
        {
            // disposed
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            error = exception;
        }

        // A clean end without disposal still reports as EndOfStreamException, so the owner can
        // tell it from a dispose, which reports null.
        Close(error ?? (_closing.IsCancellationRequested ? null : new EndOfStreamException()));
    }

    private void Dispatch(ProtoMessage frame)
    {
        IMessage message;
        try
        {
            message = CtraderPayloads.Unwrap(frame);
        }
        catch (InvalidProtocolBufferException exception)
        {
            // One unreadable frame is skipped; the connection stays up.
            _logger.LogWarning(exception, "Unreadable cTrader message {PayloadType}", frame.PayloadType);
            return;
        }

        if (message is null)
        {
            _logger.LogDebug("Unknown cTrader payload type {PayloadType}", frame.PayloadType);
            return;
        }

        // Heartbeats from the server only keep the line alive and are not counted or forwarded.
        if (message is ProtoHeartbeatEvent)
        {
            return;
        }

        // Raw broker messages: what the broker pushed, before anything answers it.
        TelemetryCounters.Shared.Increment(TelemetrySources.GetOrAdd(
            frame.PayloadType, _ => "ctrader." + message.Descriptor.Name));

        // A frame whose id no longer waits, after timeout or cancel, goes to the subscribers
        // instead.
        var delivered = frame.HasClientMsgId
          && _pending.TryRemove(frame.ClientMsgId, out var pending)
          && Complete(pending, message);

        // Execution events reach the subscribers even when they answer a request.
        if (!delivered || message is ProtoOAExecutionEvent)
        {
            MessageReceived?.Invoke(message);
        }
    }

    private static bool Complete(TaskCompletionSource<IMessage> pending, IMessage message)
    {
        if (GetError(message) is { } error)
        {
            // An error answer still counts as delivered, so it isn't also published as an event.
            pending.TrySetException(error);
            return true;
        }

        pending.TrySetResult(message);
        return true;
    }

    /// <summary>The exception a response carries for its protocol error, if it is one.</summary>
    public static CtraderRequestException? GetError(IMessage message) => message switch
    {
        ProtoOAErrorRes r => new(r.ErrorCode, r.HasDescription ? r.Description : null, null,
            r.HasRetryAfter ? TimeSpan.FromSeconds(r.RetryAfter) : null, null, null),
        ProtoErrorRes r => new(r.ErrorCode, r.HasDescription ? r.Description : null, null, null, null, null),
        ProtoOAOrderErrorEvent r => new(r.ErrorCode, r.HasDescription ? r.Description : null, BrokerErrorKind.Rejected, null, null, null),
        _ => null,
    };

    // Once: marks the connection dead, fails everything in flight, and tells the owner exactly once.
    private void Close(Exception? error)
    {
        // Only the first caller proceeds; the read loop and DisposeAsync may both get here.
        if (Interlocked.Exchange(ref _closed, 1) != 0)
        {
            return;
        }

        // Cancelled before the stream is disposed so the read loop's failure reads as closing.
        _closing.Cancel();
        _heartbeat?.Dispose();
        try
        {
            _stream.Dispose();
        }
        catch (Exception exception) when (exception is IOException or ObjectDisposedException)
        {
        }

        foreach (var (_, pending) in _pending)
        {
            // Requests still waiting fail with the close's cause as inner exception, null on
            // dispose.
            pending.TrySetException(new IOException("The cTrader connection closed.", error));
        }

        // Cleared after failing all, so late answers find no waiter.
        _pending.Clear();

        // Raised on whichever thread closed: the read loop or the disposer.
        Closed?.Invoke(error);
    }

    public async ValueTask DisposeAsync()
    {
        Close(null);
        if (_reader is not null)
        {
            // Waits for the read loop to finish so no event fires after disposal returns.
            await _reader.ConfigureAwait(false);
        }
    }
}
