using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Channels;

namespace CYRINO.Domain.Managers
{
    /// <summary>
    /// The runtime broker of market data for the whole platform.
    /// <para>
    /// It decides which listings stream ticks continuously (the only ones that occupy an
    /// api line, at most <see cref="MaxLines"/>) and which ones are read one-shot. Each
    /// consumer asks whatever it wants through methods and the manager serves it without
    /// competing for the lines among itself:
    /// </para>
    /// <list type="bullet">
    /// <item> a second quote subscription of the same listing reuses the line that is already open;
    /// </item><item> a second tick-by-tick subscription shares one broker stream with the first;
    /// </item><item> a quote snapshot of a listing that has a line open costs nothing — it reads the latest known quote;
    /// </item><item> the remaining lines stay free for whoever needs one;
    /// </item><item> a place that holds a line of its own (a chart) asks for one through <see cref="AcquireLine"/>.
    /// </item></list>
    /// <para>
    /// The latest known quote of every shared line is kept here in the manager, so a snapshot
    /// of a listing already streaming is answered without asking the broker again.
    /// </para>
    /// </summary>
    public class MarketDataManager : IMarketDataManager
    {
        private IBrokerClient _brokerClient;
        private TimeProvider _timeProvider;
        private ILogger<MarketDataManager> _logger;

        /// <summary>
        /// Object used to control every access to <see cref="_streams"/>.
        /// </summary>
        private readonly Lock _lock = new();

        /// <summary>
        /// Everything currently consuming market data: one entry per lent line plus the shared
        /// quote lines the manager keeps open, keyed by stream id.
        /// </summary>
        private readonly Dictionary<long, MarketDataStreamDto> _streams = new();

        /// <summary>
        /// The quote lines of the listings being streamed, shared by every place that needs the
        /// same listing — the line is closed when its last subscriber leaves.
        /// </summary>
        private readonly Dictionary<string, SharedQuoteLine> _shared = new();

        /// <summary>
        /// The tick-by-tick streams — one per contract AND tick type, shared by every subscriber
        /// of the same pair.
        /// </summary>
        private readonly Dictionary<string, SharedTickByTickStream> _sharedTickByTick = new();

        /// <summary>
        /// The feed and listing pairs already warned about — a listing that keeps being refused
        /// is logged in full once, every later refusal at Debug.
        /// </summary>
        private readonly HashSet<string> _unknownLogged = new();

        /// <summary>
        /// Sequential id of the last lent line.
        /// </summary>
        private long _nextStreamId;

        /// <summary>
        /// The quote snapshot requests in flight. Every snapshot opens (and at best closes) a
        /// broker ticker, so a client that asks in a loop would exhaust the broker's tickers;
        /// they are limited to <see cref="MaxConcurrentSnapshots"/>.
        /// </summary>
        private int _activeSnapshots;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="brokerClient">Broker client.</param>
        /// <param name="timeProvider">Provider of the current time.</param>
        /// <param name="logger">Logger.</param>
        public MarketDataManager(IBrokerClient brokerClient,
            TimeProvider timeProvider,
            ILogger<MarketDataManager> logger)
        {
            _brokerClient = brokerClient;
            _timeProvider = timeProvider;
            _logger = logger;
        }

        #region IMarketDataManager Members

        #region Properties

        /// <inheritdoc />
        public int ActiveLines
        {
            get
            {
                using (_lock.EnterScope())
                {
                    return _streams.Count;
                }
            }
        }

        /// <inheritdoc />
        public int ActiveTickByTick
        {
            get
            {
                using (_lock.EnterScope())
                {
                    return _sharedTickByTick.Count;
                }
            }
        }

        /// <inheritdoc />
        public int ActiveSnapshots => Volatile.Read(ref _activeSnapshots);

        /// <inheritdoc />
        public int MaxLines => _brokerClient.Limits.MaxQuoteLines;

        /// <inheritdoc />
        public int MaxTickByTick => _brokerClient.Limits.MaxTickByTick;

        /// <inheritdoc />
        public int MaxConcurrentSnapshots => _brokerClient.Limits.MaxConcurrentSnapshots;

        #endregion

        /// <inheritdoc />
        public event Action? StreamsChanged;

        #region Market data

        /// <inheritdoc />
        public IReadOnlyList<MarketDataStreamDto> GetActiveStreams()
        {
            using (_lock.EnterScope())
            {
                // A copy is taken under the lock, ordered by opening time and then by id, so
                // callers can enumerate it freely.
                return [.. _streams.Values.OrderBy(x => x.OpenedAt).ThenBy(x => x.Id)];
            }
        }

        /// <inheritdoc />
        public async IAsyncEnumerable<QuoteDto> SubscribeQuotesAsync(ContractDto contract,
            [EnumeratorCancellation] CancellationToken cancellationToken = default,
            QuoteExtras extras = QuoteExtras.None,
            string owner = "")
        {
            if (!_brokerClient.IsConnected)
            {
                throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.BrokerNotConnected.GetValidationMessage());
            }

            var feedKey = _brokerClient.QuoteFeedKey;
            var key = MarketDataShareHelpers.GetShareKey(contract, extras, feedKey);
            var subscriber = new QuoteSubscriber(owner);

            SharedQuoteLine line;
            bool opened = false;
            int lines;
            int subscribers;
            using (_lock.EnterScope())
            {
                if (_shared.TryGetValue(key, out var existing))
                {
                    line = existing;
                    line.Subscribers.Add(subscriber);
                    // A consumer starting in the middle shows the very same values right away.
                    if (line.Latest is not null)
                    {
                        // This is written under the lock, before the pump can publish its next
                        // quote, so a late subscriber gets the latest value first and later ones
                        // in order.
                        subscriber.Quotes.Writer.TryWrite(line.Latest.Clone());
                    }
                    UpdateStream(line);
                }
                else
                {
                    // AddStream throws when every line is busy. It runs before the line goes into
                    // _shared, so a refused subscription leaves nothing registered, and the try
                    // block with Leave is never reached.
                    var streamId = AddStream(MarketDataStreamKind.Tick, contract, owner, extras);
                    line = new SharedQuoteLine(key, streamId, contract, extras)
                    {
                        ListingKey = MarketDataShareHelpers.GetListingKey(contract),
                        FeedKey = feedKey,
                    };
                    line.Subscribers.Add(subscriber);
                    _shared[key] = line;
                    opened = true;
                }
                // The counts are read inside the lock so the log shows the state this subscription
                // produced.
                lines = _streams.Count;
                subscribers = line.Subscribers.Count;
            }

            if (opened)
            {
                _logger.LogInformation("Quote line opened: {Symbol} for {Owner}{Extras}, lines {Lines}/{MaxLines}",
                    contract.GetDisplayName(), owner, extras == QuoteExtras.None ? "" : $", extras {extras}", lines, MaxLines);
            }
            else
            {
                _logger.LogDebug("Quote line shared: {Symbol} for {Owner}, {Subscribers} subscribers",
                    contract.GetDisplayName(), owner, subscribers);
            }

            try
            {
                // StreamsChanged is raised outside the lock, so handlers may call back into the
                // manager.
                StreamsChanged?.Invoke();

                if (opened)
                {
                    // Only the subscriber that created the line starts the pump, and only after
                    // the line is registered. Every later subscriber found in _shared is fed by
                    // this same pump.
                    _ = Task.Run(() => PumpAsync(line));
                }

                await foreach (var quote in subscriber.Quotes.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                {
                    yield return quote;
                }
            }
            finally
            {
                // This runs when the consumer stops enumerating, cancels, or the channel
                // completes, so every subscriber is taken off its line.
                Leave(line, subscriber);
            }
        }

        /// <inheritdoc />
        public QuoteDto? GetLatestQuote(ContractDto contract)
        {
            // The manager is the only place that knows which listings already stream and with
            // which quotes, so a snapshot of a listing already open costs no other line: it
            // reads the latest known quote.
            // Only lines of the same feed count (ListingKey alone names ONE broker's contract):
            // answering a snapshot with ANOTHER broker's quote would show numbers of another
            // instrument as if they belonged to this one.
            var listingKey = MarketDataShareHelpers.GetListingKey(contract);
            var feedKey = _brokerClient.QuoteFeedKey;
            using (_lock.EnterScope())
            {
                foreach (var line in _shared.Values)
                {
                    // The first matching line wins, whatever its extras. Lines with no quote yet
                    // are skipped.
                    if (line.Latest is not null && line.FeedKey == feedKey && line.ListingKey == listingKey)
                    {
                        return line.Latest.Clone();
                    }
                }
            }

            return null;
        }

        /// <inheritdoc />
        public async Task<QuoteDto?> GetQuoteSnapshotAsync(ContractDto contract, CancellationToken cancellationToken = default)
        {
            if (!_brokerClient.IsConnected)
            {
                throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.BrokerNotConnected.GetValidationMessage());
            }

            // A listing already streaming has its latest values sitting in the manager: a
            // snapshot then answers without opening ANOTHER ticker at the broker — and without
            // competing for a ticker slot with them.
            // A snapshot has no extras, so it is answered only by a plain line (same Extras of
            // the share key) of the same listing: a quote with extras would hand the order book
            // to a caller that did not ask for it.
            var shareKey = MarketDataShareHelpers.GetShareKey(contract, QuoteExtras.None, _brokerClient.QuoteFeedKey);
            using (_lock.EnterScope())
            {
                // Only a line whose pump has already delivered a quote answers here. A line just
                // opened with no Latest yet falls through to a broker snapshot.
                if (_shared.TryGetValue(shareKey, out var line) && line.Latest is not null)
                {
                    return line.Latest.Clone();
                }
            }

            // The counter is incremented first and rolled back on overflow, so two callers racing
            // for the last slot cannot both pass. For example, with a limit of 3 and 3 already
            // running, the fourth caller increments to 4, sees 4 > 3 and goes back to 3.
            if (Interlocked.Increment(ref _activeSnapshots) > MaxConcurrentSnapshots)
            {
                Interlocked.Decrement(ref _activeSnapshots);
                _logger.LogDebug("Quote snapshot of {Symbol} refused: {Max} already running",
                    contract.GetDisplayName(), MaxConcurrentSnapshots);
                throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.TooManySnapshots
                    .GetValidationMessage(MaxConcurrentSnapshots));
            }

            using var timeout = new CancellationTokenSource(MarketDataConstants.SnapshotTimeout, _timeProvider);
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);
            try
            {
                var ticks = await _brokerClient.GetMarketDataSnapshotAsync(contract, linked.Token).ConfigureAwait(false);

                var quote = new QuoteDto();
                foreach (var tick in ticks)
                {
                    quote.Apply(tick);
                }
                return quote;
            }
            catch (OperationCanceledException) when (timeout.IsCancellationRequested && !cancellationToken.IsCancellationRequested)
            {
                _logger.LogWarning("Quote snapshot of {Symbol} timed out after {Timeout}", contract.GetDisplayName(), MarketDataConstants.SnapshotTimeout);
                throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.SnapshotFailed.GetValidationMessage());
            }
            finally
            {
                // This runs for every request that got past the limit, including failures and
                // timeouts, so its slot is always given back.
                Interlocked.Decrement(ref _activeSnapshots);
            }
        }

        #endregion

        #region Streams

        /// <inheritdoc />
        public long AcquireLine(MarketDataStreamKind kind, ContractDto contract, string owner = "", QuoteExtras extras = QuoteExtras.None)
        {
            long streamId;
            int lines;
            using (_lock.EnterScope())
            {
                streamId = AddStream(kind, contract, owner, extras);
                lines = _streams.Count;
            }

            _logger.LogInformation("{Kind} line taken: {Symbol} for {Owner}, lines {Lines}/{MaxLines}",
                kind, contract.GetDisplayName(), owner, lines, MaxLines);

            StreamsChanged?.Invoke();
            return streamId;
        }

        /// <inheritdoc />
        public void ReleaseLine(long streamId)
        {
            bool removed;
            int lines;
            using (_lock.EnterScope())
            {
                removed = _streams.Remove(streamId);
                lines = _streams.Count;
            }

            // An unknown or already released id is ignored, so releasing twice has no effect and
            // raises no event.
            if (!removed)
            {
                return;
            }

            _logger.LogInformation("Line {StreamId} released, lines {Lines}/{MaxLines}", streamId, lines, MaxLines);
            StreamsChanged?.Invoke();
        }

        #endregion

        #region Tick by tick

        /// <inheritdoc />
        public async IAsyncEnumerable<TickByTickDto> SubscribeTickByTickAsync(ContractDto contract, TickByTickType tickType,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (!_brokerClient.IsConnected)
            {
                throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.BrokerNotConnected.GetValidationMessage());
            }

            var key = MarketDataShareHelpers.GetTickByTickShareKey(contract, tickType);
            var subscriber = new TickByTickSubscriber();

            SharedTickByTickStream stream;
            bool opened = false;
            using (_lock.EnterScope())
            {
                if (_sharedTickByTick.TryGetValue(key, out var existing))
                {
                    stream = existing;
                }
                else
                {
                    // The broker allows a limited number of simultaneous tick-by-tick lines.
                    if (_sharedTickByTick.Count >= MaxTickByTick)
                    {
                        _logger.LogInformation("Tick-by-tick for {Symbol} refused: all {Max} in use",
                            contract.GetDisplayName(), MaxTickByTick);
                        throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.TickByTickInUse
                            .GetValidationMessage(MaxTickByTick));
                    }

                    stream = new SharedTickByTickStream(key, contract, tickType);
                    _sharedTickByTick[key] = stream;
                    opened = true;
                }
                stream.Subscribers.Add(subscriber);
            }

            if (opened)
            {
                _logger.LogInformation("Tick-by-tick opened: {Symbol} {TickType}", contract.GetDisplayName(), tickType);
            }

            try
            {
                // The task runs only for the subscriber that opened the stream; the others only read their channel.
                if (opened)
                {
                    // The stream is already in _sharedTickByTick with this subscriber, so later
                    // subscribers join it instead of opening another.
                    _ = Task.Run(() => PumpTickByTickAsync(stream));
                }

                await foreach (var tick in subscriber.Ticks.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                {
                    yield return tick;
                }
            }
            finally
            {
                LeaveTickByTick(stream, subscriber);
            }
        }

        #endregion

        #endregion

        #region Privates

        /// <summary>
        /// Registers a new line. Must be called with <see cref="_lock"/> held.
        /// </summary>
        /// <returns>The id of the new line.</returns>
        private long AddStream(MarketDataStreamKind kind, ContractDto contract, string owner, QuoteExtras extras)
        {
            // The limit counts every entry of _streams: shared quote lines and lent lines alike.
            if (_streams.Count >= MaxLines)
            {
                _logger.LogWarning("No free market data line for {Symbol} ({Owner}): all {MaxLines} in use",
                    contract.GetDisplayName(), owner, MaxLines);
                throw new DrabeTiaBadRequestException(ValidationCodes.MarketDataValidationCodes.AllLinesBusy
                    .GetValidationMessage(MaxLines));
            }

            // Ids start at 1, only grow, and are never reused, even after a release.
            var streamId = ++_nextStreamId;
            _streams[streamId] = new MarketDataStreamDto
            {
                Id = streamId,
                Kind = kind,
                Contract = contract,
                Extras = extras,
                Owner = owner,
                Owners = MarketDataShareHelpers.GetOwners([owner]),
                OpenedAt = _timeProvider.GetUtcNow(),
            };
            return streamId;
        }

        /// <summary>
        /// Refreshes the subscribers of <paramref name="line"/> in the dto exposed by
        /// <see cref="GetActiveStreams"/>, when it is still registered. Must be called with
        /// <see cref="_lock"/> held.
        /// </summary>
        private void UpdateStream(SharedQuoteLine line)
        {
            if (_streams.TryGetValue(line.StreamId, out var stream))
            {
                // The dto in the table is replaced by the value WithSubscribers returns, listing
                // the owners of every current subscriber.
                _streams[line.StreamId] = stream.WithSubscribers(line.Subscribers.Select(x => x.Owner));
            }
        }

        /// <summary>
        /// Takes <paramref name="subscriber"/> off a quote line and, when the line has no one else
        /// left, closes it: the line goes back to the pool and its consumers run out.
        /// </summary>
        private void Leave(SharedQuoteLine line, QuoteSubscriber subscriber)
        {
            bool closeLine = false;
            using (_lock.EnterScope())
            {
                // A subscriber already taken off, or a line the pump has already closed, needs
                // nothing more here. Close has removed the line from both tables, and the pump
                // completes the remaining channels itself.
                if (!line.Subscribers.Remove(subscriber) || line.IsClosed)
                {
                    return;
                }

                if (line.Subscribers.Count == 0)
                {
                    closeLine = Close(line);
                }
                else
                {
                    UpdateStream(line);
                }
            }

            if (closeLine)
            {
                _logger.LogInformation("Quote line closed: {Symbol} (last subscriber left)", line.Contract.GetDisplayName());
                // Cancelling stops the broker subscription, and the pump leaves its loop. Its own
                // Close call then returns false, so the end is logged only once.
                line.Cancel.Cancel();
            }
            StreamsChanged?.Invoke();
        }

        /// <summary>
        /// Final state of a quote line: off the sharing table and off the lent lines. Called by
        /// the pump at its end, or by the last subscriber leaving. Must be called with
        /// <see cref="_lock"/> held.
        /// </summary>
        private bool Close(SharedQuoteLine line)
        {
            if (line.IsClosed)
            {
                return false;
            }

            line.IsClosed = true;
            _shared.Remove(line.Key);
            _streams.Remove(line.StreamId);
            return true;
        }

        /// <summary>
        /// Reads a quote line from the broker into the subscribers it has, keeping its latest
        /// quote. Closes the line when it ends.
        /// </summary>
        private async Task PumpAsync(SharedQuoteLine line)
        {
            Exception? error = null;
            try
            {
                var quote = new QuoteDto();
                await foreach (var tick in _brokerClient.SubscribeMarketDataAsync(line.Contract, line.Cancel.Token, line.Extras).ConfigureAwait(false))
                {
                    // Apply returning false means the tick changed nothing, so no copy is
                    // published.
                    if (!quote.Apply(tick))
                    {
                        continue;
                    }

                    using (_lock.EnterScope())
                    {
                        // Latest and every subscriber get separate clones because the pump keeps
                        // changing quote with later ticks, and readers must not see a value change
                        // after they receive it.
                        line.Latest = quote.Clone();
                        foreach (var subscriber in line.Subscribers)
                        {
                            subscriber.Quotes.Writer.TryWrite(line.Latest.Clone());
                        }
                    }
                }
            }
            catch (OperationCanceledException ex) when (line.Cancel.IsCancellationRequested)
            {
                _logger.LogCancelled(ex, nameof(PumpAsync));
            }
            catch (Exception ex)
            {
                error = ex;
            }

            bool closed;
            using (_lock.EnterScope())
            {
                // Close returns true only for its first caller. Of the pump and the last
                // subscriber leaving, exactly one logs the end and raises StreamsChanged.
                closed = Close(line);
                foreach (var subscriber in line.Subscribers)
                {
                    // Completing with the error makes each subscriber's ReadAllAsync rethrow it,
                    // while null just ends the enumeration. The line is already off _shared, so no
                    // subscriber can join it after this.
                    subscriber.Quotes.Writer.TryComplete(error);
                }
            }

            // A contract the broker does not know is not a broken line to report as one: it is
            // logged ONCE per feed and listing at Information with the listing's name, every later
            // refusal at Debug. Any other end of the line is logged with its reason.
            if (closed && error is not null && error.IsUnknownInstrument())
            {
                bool firstTime;
                using (_lock.EnterScope())
                {
                    // The key is per broker and listing, so the same listing refused by another
                    // broker is logged in full once more.
                    firstTime = _unknownLogged.Add($"{_brokerClient.Broker}:{line.ListingKey}");
                }
                _logger.Log(firstTime ? LogLevel.Information : LogLevel.Debug,
                    "Quote line of {Symbol} refused by {Broker}: {Error}", line.Contract.GetDisplayName(),
                    _brokerClient.Broker.GetBrokerName(), error.Message);
            }
            else if (closed)
            {
                // A clean end is logged at Information. A closed connection is logged without the
                // exception object, so no stack trace is attached.
                _logger.Log(error is null ? LogLevel.Information : error.GetCaughtLevel(LogLevel.Warning), error is null || error.IsConnectionClosed() ? null : error, "Quote line of {Symbol} ended by {Broker}{Failed}",
                    line.Contract.GetDisplayName(), _brokerClient.Broker.GetBrokerName(), error is null ? "" : ": " + error.Message);
            }

            if (closed)
            {
                StreamsChanged?.Invoke();
            }
        }

        #endregion

        #region Tick by tick private members

        /// <summary>
        /// One tick-by-tick stream shared by every subscriber of the same contract and tick type.
        /// </summary>
        private sealed class SharedTickByTickStream
        {
            public SharedTickByTickStream(string key, ContractDto contract, TickByTickType tickType)
            {
                Key = key;
                Contract = contract;
                TickType = tickType;
                Subscribers = [];
                Cancel = new CancellationTokenSource();
            }

            public string Key { get; }
            public ContractDto Contract { get; }
            public TickByTickType TickType { get; }
            public List<TickByTickSubscriber> Subscribers { get; }
            public CancellationTokenSource Cancel { get; }
            public bool IsClosed { get; set; }
        }

        /// <summary>
        /// Takes <paramref name="subscriber"/> off a tick-by-tick stream and, when the stream has no one else
        /// left, closes it: the broker line is cancelled and its consumers run out.
        /// </summary>
        private void LeaveTickByTick(SharedTickByTickStream stream, TickByTickSubscriber subscriber)
        {
            bool closeStream;
            using (_lock.EnterScope())
            {
                // A stream that still has subscribers stays open. A subscriber not found is
                // ignored.
                if (!stream.Subscribers.Remove(subscriber) || stream.Subscribers.Count > 0)
                {
                    return;
                }

                closeStream = CloseTickByTick(stream);
            }

            if (closeStream)
            {
                _logger.LogInformation("Tick-by-tick closed: {Symbol} {TickType} (last subscriber left)",
                    stream.Contract.GetDisplayName(), stream.TickType);
                // Cancelling stops PumpTickByTickAsync, and the CloseTickByTick call in its
                // finally block then returns false.
                stream.Cancel.Cancel();
            }
        }

        /// <summary>
        /// Final state of a tick-by-tick stream: off the sharing table. Called once the stream is no
        /// longer running — by the pump at its end, or by the last subscriber leaving. Must be called
        /// with <see cref="_lock"/> held.
        /// </summary>
        private bool CloseTickByTick(SharedTickByTickStream stream)
        {
            if (stream.IsClosed)
            {
                return false;
            }

            stream.IsClosed = true;
            _sharedTickByTick.Remove(stream.Key);
            return true;
        }

        /// <summary>
        /// One consumer of a shared tick-by-tick stream: its own channel, so a slow reader does not
        /// hold back the others — every tick is delivered to every subscriber.
        /// </summary>
        private sealed class TickByTickSubscriber
        {
            /// <summary>
            /// Unbounded, so the pump never waits on a slow reader. SingleReader, because each
            /// channel has one enumerator.
            /// </summary>
            public Channel<TickByTickDto> Ticks { get; } = Channel.CreateUnbounded<TickByTickDto>(
                new UnboundedChannelOptions { SingleReader = true });
        }

        /// <summary>
        /// Reads a shared tick-by-tick stream from the broker into the channel of every subscriber.
        /// Closes the stream when it ends.
        /// </summary>
        private async Task PumpTickByTickAsync(SharedTickByTickStream stream)
        {
            Exception? error = null;
            try
            {
                await foreach (var tick in _brokerClient.SubscribeTickByTickAsync(stream.Contract, stream.TickType, stream.Cancel.Token).ConfigureAwait(false))
                {
                    // Holding the lock keeps Subscribers from changing while it is iterated.
                    lock (_lock)
                    {
                        foreach (var subscriber in stream.Subscribers)
                        {
                            subscriber.Ticks.Writer.TryWrite(tick);
                        }
                    }
                }
            }
            catch (OperationCanceledException ex) when (stream.Cancel.IsCancellationRequested)
            {
                _logger.LogCancelled(ex, nameof(PumpTickByTickAsync));
            }
            catch (Exception ex)
            {
                error = ex;
            }
            finally
            {
                using (_lock.EnterScope())
                {
                    // The end is logged only when the pump itself closes the stream. If the last
                    // subscriber already left, CloseTickByTick has run and returns false here.
                    if (CloseTickByTick(stream))
                    {
                        _logger.Log(error is null ? LogLevel.Information : error.GetCaughtLevel(LogLevel.Warning), error is null || error.IsConnectionClosed() ? null : error, "Tick-by-tick of {Symbol} {TickType} ended by {Broker}{Failed}",
                            stream.Contract.GetDisplayName(), stream.TickType, _brokerClient.Broker.GetBrokerName(),
                            error is null ? "" : ": " + error.Message);
                    }

                    foreach (var subscriber in stream.Subscribers)
                    {
                        subscriber.Ticks.Writer.TryComplete(error);
                    }
                }
            }
        }

        #endregion

        #region Quote lines private members

        /// <summary>
        /// One quote line — a subscription to the broker — shared by every consumer of the same
        /// listing and extras: opened by the first and closed by the last one.
        /// </summary>
        private sealed class SharedQuoteLine
        {
            public SharedQuoteLine(string key, long streamId, ContractDto contract, QuoteExtras extras)
            {
                Key = key;
                StreamId = streamId;
                Contract = contract;
                Extras = extras;
                // These stay empty until the creator sets them through their init accessors.
                ListingKey = string.Empty;
                FeedKey = string.Empty;
                Subscribers = [];
                Cancel = new CancellationTokenSource();
            }

            public string Key { get; }
            public long StreamId { get; }
            public ContractDto Contract { get; }
            public QuoteExtras Extras { get; }

            /// <summary>
            /// The listing this line streams.
            /// </summary>
            public string ListingKey { get; init; }

            /// <summary>
            /// The broker feed this line streams from.
            /// </summary>
            public string FeedKey { get; init; }
            public List<QuoteSubscriber> Subscribers { get; }
            public CancellationTokenSource Cancel { get; }
            public bool IsClosed { get; set; }
            public QuoteDto? Latest { get; set; }
        }

        private sealed class QuoteSubscriber
        {
            public QuoteSubscriber(string owner)
            {
                Owner = owner;
                // Unbounded, so the pump never waits on a slow reader. SingleReader, because each
                // channel is enumerated by one subscriber only.
                Quotes = Channel.CreateUnbounded<QuoteDto>(new UnboundedChannelOptions { SingleReader = true });
            }

            public string Owner { get; }
            public Channel<QuoteDto> Quotes { get; }
        }

        #endregion
    }
}
