/*
 * Maps contracts to cTrader symbol ids and shares one server subscription per symbol among all
 * consumers: spot quotes, depth quotes, and live trendbars per period. Each shared subscription is
 * a reference-counted line kept in a session dictionary and fanned out to per-consumer channels.
 * The session.Subscriptions semaphore serializes every acquire and release, lock(session.Spots)
 * guards the Spots, Depths and LiveBars dictionaries, and each line's own lock guards its state.
 * Consumers acquire a line before opening a channel and release it in a finally block; live bars
 * also hold the symbol's spot line. History bars and ticks are fetched with paged or widening
 * requests.
 */
using System.Collections.Immutable;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using Google.Protobuf;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Ctrader.DtoMappings;

namespace CYRINO.Ctrader;

public sealed partial class CtraderApiClient : ICtraderApiClient
{
    /// <summary>
    /// Returns the id stored for this contract and server only if the session still lists it and
    /// its name matches the contract's symbol (a contract with no symbol skips the name check).
    /// Otherwise it returns the first session symbol whose normalized name matches, or null.
    /// </summary>
    private static long? TryResolve(CtraderSession session, ContractDto contract)
    {
        string key = CtraderSymbols.Normalize(contract.Symbol);

        long? storedId = CtraderSymbols.GetSymbolId(contract, session.ServerKey);
        // The name check stops a stale stored id that now points at another instrument from being
        // used.
        if (storedId is not null && session.Symbols.TryGetValue(storedId.Value, out ProtoOALightSymbol found) &&
            (key.Length == 0 || CtraderSymbols.Normalize(found.SymbolName) == key)) return storedId;

        // With no symbol text and no usable stored id, there is nothing to search by.
        if (key.Length == 0) return null;

        foreach (ProtoOALightSymbol symbol in session.Symbols.Values)
        {
            if (CtraderSymbols.Normalize(symbol.SymbolName) == key) return symbol.SymbolId;
        }

        return null;
    }

    /// <summary>
    /// Like TryResolve, but throws UnknownInstrument instead of returning null.
    /// </summary>
    private static long Resolve(CtraderSession session, ContractDto contract)
    {
        long? id = TryResolve(session, contract);
        if (id is null) throw new BrokerRequestException(BrokerErrorKind.UnknownInstrument, contract.Symbol + " isn't a symbol of this cTrader account.");
        return id.Value;
    }


    /// <summary>
    /// This is an async iterator, so resolving and subscribing happen on the first MoveNextAsync,
    /// not at the call.
    /// </summary>
    public async IAsyncEnumerable<MarketDataTickDto> SubscribeMarketDataAsync(ContractDto contract, [EnumeratorCancellation] CancellationToken cancellationToken = default, QuoteExtras extras = QuoteExtras.None)
    {
        CtraderSession session = GetSession();
        long symbolId = Resolve(session, contract);

        // Adds one to the symbol's spot reference count, so the finally block must release exactly
        // once.
        SpotLine line = await AcquireSpotAsync(session, symbolId, cancellationToken);
        Channel<IReadOnlyList<MarketDataTickDto>> channel = line.Ticks.Subscribe();
        try
        {
            while (true)
            {
                // Returns false once ReleaseSpotAsync completes the line's Ticks, which ends the
                // stream. Cancellation throws out of the loop and still runs the finally block.
                bool more = await channel.Reader.WaitToReadAsync(cancellationToken);
                if (!more) yield break;

                // Drains every queued batch before waiting again, flattening the batches into
                // single ticks.
                while (channel.Reader.TryRead(out IReadOnlyList<MarketDataTickDto>? batch))
                {
                    for (int i = 0; i < batch.Count; i++) yield return batch[i];
                }
            }
        }
        finally
        {
            // The channel is unsubscribed before the release, so a final release that completes
            // Ticks no longer sees this reader.
            line.Ticks.Unsubscribe(channel);
            await ReleaseSpotAsync(session, symbolId);
        }
    }

    /// <summary>
    /// Returns as soon as the line's state holds both a bid and an ask. Otherwise it waits for
    /// further ticks for up to five seconds on _time, then returns whatever partial snapshot
    /// exists.
    /// </summary>
    public async Task<IReadOnlyList<MarketDataTickDto>> GetMarketDataSnapshotAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        CtraderSession session = GetSession();

        SpotLine line = await AcquireSpotAsync(session, Resolve(session, contract), cancellationToken);
        Channel<IReadOnlyList<MarketDataTickDto>> channel = line.Ticks.Subscribe();
        try
        {
            using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(5), _time);
            using CancellationTokenSource linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);

            // The state is checked before any wait, so an already quoted symbol returns at once.
            while (true)
            {
                lock (line)
                {
                    if (line.State is { Bid: not null, Ask: not null }) return line.State.GetSnapshot();
                }

                try
                {
                    // A completed channel or the five-second timeout ends the wait. A cancellation
                    // by the caller is not caught and propagates.
                    if (!await channel.Reader.WaitToReadAsync(linked.Token)) break;
                    // The batch itself is discarded: it only signals that the state may have
                    // changed, and the loop re-checks it under the lock.
                    channel.Reader.TryRead(out _);
                }
                catch (OperationCanceledException) when (timeout.IsCancellationRequested)
                {
                    break;
                }
            }

            lock (line) return line.State.GetSnapshot();
        }
        finally
        {
            line.Ticks.Unsubscribe(channel);
            // The symbol id is resolved again here to release the line acquired above.
            await ReleaseSpotAsync(session, Resolve(session, contract));
        }
    }

    // One subscription per symbol serves every consumer; a repeat for the same symbol is
    // answered with ALREADY_SUBSCRIBED.
    private async Task<SpotLine> AcquireSpotAsync(CtraderSession session, long symbolId, CancellationToken cancellationToken)
    {
        // The semaphore makes check, insert, server request and count increment one step against
        // concurrent acquires and releases of any symbol.
        await session.Subscriptions.WaitAsync(cancellationToken);
        try
        {
            SpotLine line;
            lock (session.Spots) session.Spots.TryGetValue(symbolId, out line!);
            if (line is null)
            {
                line = new SpotLine();
                // The line is stored before the request is sent, so spot events arriving as soon
                // as the server accepts already find it in OnSpot.
                lock (session.Spots) session.Spots[symbolId] = line;

                try
                {
                    ProtoOASubscribeSpotsReq request = new()
                    {
                        CtidTraderAccountId = session.AccountId,
                        SubscribeToSpotTimestamp = true
                    };
                    request.SymbolId.Add(symbolId);
                    await session.Connection.RequestAsync<ProtoOASubscribeSpotsRes>(request, historical: false, cancellationToken);
                }
                catch (CtraderRequestException ex) when (ex.Code == CtraderErrors.AlreadySubscribed) { }
                catch
                {
                    // On any other failure the line is dropped before its count was raised, so no
                    // consumer holds it.
                    lock (session.Spots) session.Spots.Remove(symbolId);
                    throw;
                }
            }

            // The count rises only after a successful or already-active subscription. It is
            // changed only while the semaphore is held.
            line.Count++;
            return line;
        }
        finally
        {
            session.Subscriptions.Release();
        }
    }

    /// <summary>
    /// Takes no cancellation token, so a consumer's finally block always completes its release.
    /// </summary>
    private async Task ReleaseSpotAsync(CtraderSession session, long symbolId)
    {
        await session.Subscriptions.WaitAsync();
        try
        {
            SpotLine line;
            lock (session.Spots)
            {
                // For example, with two consumers the first release leaves Count at 1 and returns.
                // The second reaches 0 and tears the line down.
                if (!session.Spots.TryGetValue(symbolId, out line!) || --line.Count > 0) return;
                session.Spots.Remove(symbolId);
            }

            // Completing Ticks ends any reader still attached to this line.
            line.Ticks.Complete();

            // With the connection closed, no unsubscribe request is sent; the local teardown above
            // has still happened.
            if (!session.Connection.IsOpen) return;

            ProtoOAUnsubscribeSpotsReq request = new() { CtidTraderAccountId = session.AccountId };
            request.SymbolId.Add(symbolId);
            await IgnoreFailureAsync(session.Connection.RequestAsync(request, historical: false), "unsubscribe spots");
        }
        finally
        {
            session.Subscriptions.Release();
        }
    }

    // One market data stream serves every quote and bar subscriber of its symbol: the quote lands
    // in the line's state, the same event updates the candle of every period open on it.
    private static void OnSpot(CtraderSession session, ProtoOASpotEvent spot)
    {
        SpotLine? line;
        // The Spots lock is released before the line lock is taken, so this code never holds both
        // at once.
        lock (session.Spots) session.Spots.TryGetValue(spot.SymbolId, out line);

        double? bid = null;
        if (line is not null)
        {
            lock (line)
            {
                // Publishing under the line lock keeps published batches in the same order as the
                // state updates.
                IReadOnlyList<MarketDataTickDto>? changes = line.State.Apply(spot);
                if (changes is { Count: > 0 }) line.Ticks.Publish(changes);
                // The bid comes from the merged line state, so it can carry over from an earlier
                // event when this one has none.
                bid = line.State.Bid;
            }
        }

        List<(ProtoOATrendbarPeriod Period, LiveBarLine Line)> bars;
        // Copies the matching live-bar lines under the lock, so the updates below run without
        // holding it.
        lock (session.Spots) bars = session.LiveBars.Where(x => x.Key.Symbol == spot.SymbolId).Select(x => (x.Key.Period, x.Value)).ToList();
        if (bars.Count == 0) return;

        // Unlike the merged bid above, this price is taken only from this event's own positive
        // bid.
        double? price = spot.HasBid && spot.Bid > 0 ? spot.Bid.ToPrice() : null;
        DateTimeOffset? time = spot.HasTimestamp ? spot.Timestamp.FromMilliseconds() : null;

        foreach ((ProtoOATrendbarPeriod period, LiveBarLine barLine) in bars)
        {
            // Takes the last trendbar of this period sent with the event, if any.
            ProtoOATrendbar? scaled = spot.Trendbar.LastOrDefault(x => x.Period == period);
            lock (barLine)
            {
                BarDto? bar = CtraderHistory.ApplySpot(barLine.Last, scaled is null ? null : CtraderHistory.ToBar(scaled), price, bid, time, CtraderHistory.GetLength(period));
                // A null result means this event changes nothing for that bar, so nothing is
                // published.
                if (bar is null) continue;
                barLine.Last = bar;
                barLine.Bars.Publish(bar);
            }
        }
    }

    // The book is kept per stream (StreamMarketDepthAsync), so each reader gets the diffs of its own rows.
    public IAsyncEnumerable<MarketDepthUpdateDto> SubscribeMarketDepthAsync(ContractDto contract, int rows, bool isSmartDepth, CancellationToken cancellationToken = default)
        => StreamMarketDepthAsync(contract, rows, cancellationToken);

    // One depth subscription serves every depth consumer of its symbol.
    private static async Task<DepthLine> AcquireDepthAsync(CtraderSession session, long symbolId, CancellationToken cancellationToken)
    {
        await session.Subscriptions.WaitAsync(cancellationToken);
        try
        {
            DepthLine line;
            lock (session.Spots) session.Depths.TryGetValue(symbolId, out line!);
            if (line is null)
            {
                line = new DepthLine();
                lock (session.Spots) session.Depths[symbolId] = line;

                try
                {
                    ProtoOASubscribeDepthQuotesReq request = new() { CtidTraderAccountId = session.AccountId };
                    request.SymbolId.Add(symbolId);
                    await session.Connection.RequestAsync<ProtoOASubscribeDepthQuotesRes>(request, historical: false, cancellationToken);
                }
                catch (CtraderRequestException ex) when (ex.Code == CtraderErrors.AlreadySubscribed) { }
                catch
                {
                    lock (session.Spots) session.Depths.Remove(symbolId);
                    throw;
                }
            }

            line.Count++;
            return line;
        }
        finally
        {
            session.Subscriptions.Release();
        }
    }

    /// <summary>
    /// Mirrors ReleaseSpotAsync for depth. Completing Events ends the readers still attached to the
    /// line.
    /// </summary>
    private async Task ReleaseDepthAsync(CtraderSession session, long symbolId)
    {
        await session.Subscriptions.WaitAsync();
        try
        {
            DepthLine line;
            lock (session.Spots)
            {
                if (!session.Depths.TryGetValue(symbolId, out line!) || --line.Count > 0) return;
                session.Depths.Remove(symbolId);
            }

            line.Events.Complete();

            if (!session.Connection.IsOpen) return;

            ProtoOAUnsubscribeDepthQuotesReq request = new() { CtidTraderAccountId = session.AccountId };
            request.SymbolId.Add(symbolId);
            await IgnoreFailureAsync(session.Connection.RequestAsync(request, historical: false), "unsubscribe depth");
        }
        finally
        {
            session.Subscriptions.Release();
        }
    }

    // A depth event is a delta: gone ids out, changed and new quotes in.
    private static void OnDepth(CtraderSession session, ProtoOADepthEvent depth)
    {
        DepthLine? line;
        // Events for symbols with no open depth line are dropped.
        lock (session.Spots) session.Depths.TryGetValue((long)depth.SymbolId, out line);
        if (line is null) return;

        lock (line)
        {
            // Deletions run before insertions, so an id in both lists stays in the book with its
            // new quote.
            foreach (ulong id in depth.DeletedQuotes) line.Quotes.Remove(id);
            foreach (ProtoOADepthQuote quote in depth.NewQuotes) line.Quotes[quote.Id] = quote;
            // The raw delta is published under the line lock, so subscribers see deltas in the
            // order the book applied them.
            line.Events.Publish(depth);
        }
    }

    /// <summary>
    /// Pages trendbar requests from the end time back to the duration's start. Bars are collected
    /// in a dictionary keyed by time, which removes duplicates from overlapping pages and keeps
    /// them sorted.
    /// </summary>
    public async Task<IReadOnlyList<BarDto>> GetBarsAsync(ContractDto contract, ChartTimeframe timeframe, HistoryDurationDto duration, BarSource source, bool useRegularTradingHours, DateTimeOffset? end = null, CancellationToken cancellationToken = default)
    {
        CtraderSession session = GetSession();
        long symbolId = Resolve(session, contract);

        // GetPeriod yields the native period and the combine value that is passed on to Combine.
        if (CtraderHistory.GetPeriod(timeframe) is not var (period, combine))
            throw new BrokerRequestException(BrokerErrorKind.Rejected, "cTrader has no bars under one minute.");

        DateTimeOffset to = end ?? _time.GetUtcNow();
        DateTimeOffset from = duration.GetStart(to);

        TimeSpan length = CtraderHistory.GetLength(period);
        TimeSpan window = CtraderHistory.GetMaxWindow(period);

        SortedDictionary<DateTimeOffset, BarDto> bars = [];

        // One request budget shared by all windows: the outer check and the post-increment inner
        // check together allow at most 40 requests.
        int pages = 0;

        // Windows run newest to oldest.
        for (DateTimeOffset windowEnd = to; windowEnd > from && pages < 40; windowEnd -= window)
        {
            // The oldest window is clipped so no request reaches before from.
            DateTimeOffset pageFrom = windowEnd - window < from ? from : windowEnd - window;
            DateTimeOffset pageTo = windowEnd;

            // Within a window, a page with more data narrows either its upper or its lower bound
            // until the window is covered or a page comes back empty.
            while (pageFrom < pageTo && pages++ < 40)
            {
                ProtoOAGetTrendbarsRes page = await session.Connection.RequestAsync<ProtoOAGetTrendbarsRes>(new ProtoOAGetTrendbarsReq
                {
                    CtidTraderAccountId = session.AccountId,
                    SymbolId = symbolId,
                    Period = period,
                    FromTimestamp = pageFrom.ToMilliseconds(),
                    ToTimestamp = pageTo.ToMilliseconds()
                }, historical: true, cancellationToken);

                List<BarDto> batch = page.Trendbar.Select(CtraderHistory.ToBar).ToList();
                foreach (BarDto bar in batch) bars[bar.Time] = bar;

                if (!page.HasMore || batch.Count == 0) break;

                // A page that reaches the end of the request holds its newest part, the rest lies before its oldest bar.
                DateTimeOffset oldest = batch.Min(x => x.Time);
                DateTimeOffset newest = batch.Max(x => x.Time);
                // Example with one-minute bars over 10:00 to 12:00: a page holding 11:00 to 11:59
                // ends one minute before pageTo, within two lengths, so pageTo becomes
                // 10:59:59.999. A page holding 10:00 to 10:59 instead moves pageFrom to 11:00.
                if (pageTo - newest <= length * 2)
                {
                    pageTo = oldest.AddMilliseconds(-1);
                }
                else
                {
                    pageFrom = newest + length;
                }
            }
        }

        // Bars outside [from, to] are dropped, then passed to Combine with the bar length and the
        // combine value.
        List<BarDto> series = [.. bars.Values.Where(x => x.Time >= from && x.Time <= to)];
        return CtraderHistory.Combine(series, length, combine);
    }

    /// <summary>
    /// Not an iterator, so it throws at the call, not on enumeration.
    /// </summary>
    public IAsyncEnumerable<BarDto> SubscribeRealtimeBarsAsync(ContractDto contract, BarSource source, bool useRegularTradingHours, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("cTrader has no 5-second bars.");

    /// <summary>
    /// Resolving and the period check happen on the first MoveNextAsync, because this is an async
    /// iterator.
    /// </summary>
    public async IAsyncEnumerable<BarDto> SubscribeLiveBarsAsync(ContractDto contract, ChartTimeframe timeframe, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        CtraderSession session = GetSession();
        long symbolId = Resolve(session, contract);

        if (CtraderHistory.GetPeriod(timeframe) is not var (period, _))
            throw new BrokerRequestException(BrokerErrorKind.Rejected, "cTrader has no bars under one minute.");

        // Live bars ride on the symbol's spot events, so the spots are subscribed first.
        await AcquireSpotAsync(session, symbolId, cancellationToken);
        LiveBarLine line;
        try
        {
            line = await AcquireLiveBarsAsync(session, symbolId, period, cancellationToken);
        }
        catch
        {
            // Keeps the spot count balanced when the live-bar subscription fails.
            await ReleaseSpotAsync(session, symbolId);
            throw;
        }

        Channel<BarDto> channel = line.Bars.Subscribe();
        try
        {
            // Ends when the final ReleaseLiveBarsAsync completes Bars, or throws on cancellation.
            await foreach (BarDto bar in channel.Reader.ReadAllAsync(cancellationToken)) yield return bar;
        }
        finally
        {
            line.Bars.Unsubscribe(channel);
            // Release runs in the reverse order of acquisition: live bars first, then spots.
            await ReleaseLiveBarsAsync(session, symbolId, period);
            await ReleaseSpotAsync(session, symbolId);
        }
    }

    /// <summary>
    /// Same reference-counted pattern, keyed by the (symbol, period) pair, so each period of a
    /// symbol has its own line and server subscription.
    /// </summary>
    private static async Task<LiveBarLine> AcquireLiveBarsAsync(CtraderSession session, long symbolId, ProtoOATrendbarPeriod period, CancellationToken cancellationToken)
    {
        await session.Subscriptions.WaitAsync(cancellationToken);
        try
        {
            LiveBarLine line;
            lock (session.Spots) session.LiveBars.TryGetValue((symbolId, period), out line!);
            if (line is null)
            {
                line = new LiveBarLine();
                lock (session.Spots) session.LiveBars[(symbolId, period)] = line;

                try
                {
                    await session.Connection.RequestAsync<ProtoOASubscribeLiveTrendbarRes>(new ProtoOASubscribeLiveTrendbarReq
                    {
                        CtidTraderAccountId = session.AccountId,
                        SymbolId = symbolId,
                        Period = period
                    }, historical: false, cancellationToken);
                }
                catch (CtraderRequestException ex) when (ex.Code == CtraderErrors.AlreadySubscribed) { }
                catch
                {
                    lock (session.Spots) session.LiveBars.Remove((symbolId, period));
                    throw;
                }
            }

            line.Count++;
            return line;
        }
        finally
        {
            session.Subscriptions.Release();
        }
    }

    /// <summary>
    /// Mirrors ReleaseSpotAsync for one (symbol, period) line, completing its Bars channel on the
    /// last release.
    /// </summary>
    private async Task ReleaseLiveBarsAsync(CtraderSession session, long symbolId, ProtoOATrendbarPeriod period)
    {
        await session.Subscriptions.WaitAsync();
        try
        {
            LiveBarLine line;
            lock (session.Spots)
            {
                if (!session.LiveBars.TryGetValue((symbolId, period), out line!) || --line.Count > 0) return;
                session.LiveBars.Remove((symbolId, period));
            }

            line.Bars.Complete();

            if (!session.Connection.IsOpen) return;

            await IgnoreFailureAsync(session.Connection.RequestAsync(new ProtoOAUnsubscribeLiveTrendbarReq
            {
                CtidTraderAccountId = session.AccountId,
                SymbolId = symbolId,
                Period = period
            }, historical: false), "unsubscribe live trendbars");
        }
        finally
        {
            session.Subscriptions.Release();
        }
    }

    /// <summary>
    /// Throws at the call, since this is not an iterator.
    /// </summary>
    public IAsyncEnumerable<TickByTickDto> SubscribeTickByTickAsync(ContractDto contract, TickByTickType tickType, CancellationToken cancellationToken = default)
        => throw new NotSupportedException("cTrader has no tick-by-tick stream: use quotes.");

    public async Task<IReadOnlyList<TickByTickDto>> GetHistoricalTicksAsync(ContractDto contract, HistoricalTickType tickType, int count, DateTimeOffset before, bool useRegularTradingHours, CancellationToken cancellationToken = default)
    {
        if (tickType == HistoricalTickType.Trades)
            throw new BrokerRequestException(BrokerErrorKind.Rejected, "cTrader has no trades tape, only bid and ask ticks.");

        CtraderSession session = GetSession();
        long symbolId = Resolve(session, contract);

        // One millisecond is taken off, so the range ends just before the given time.
        DateTimeOffset to = before.AddMilliseconds(-1);

        // Shorter counts are enough when ticks are busy, but maybe not in quiet products, so the
        // window widens until it holds the count, then trims back to the newest ones asked for.
        List<TickByTickDto> ticks = [];
        // The span grows fourfold per round (1h, 4h, 16h, 64h, ...) until it reaches
        // MaxTickWindow. Each round fetches the whole span again rather than only the added part.
        TimeSpan span = TimeSpan.FromHours(1);

        while (true)
        {
            if (span > CtraderConstants.MaxTickWindow) span = CtraderConstants.MaxTickWindow;
            DateTimeOffset from = to - span;

            // Bids and asks are fetched separately and merged into one list, as midpoints when
            // asked.
            List<(DateTimeOffset Time, double Price)> bids = await GetTicksAsync(session, symbolId, ProtoOAQuoteType.Bid, from, to, cancellationToken);
            List<(DateTimeOffset Time, double Price)> asks = await GetTicksAsync(session, symbolId, ProtoOAQuoteType.Ask, from, to, cancellationToken);

            ticks = CtraderHistory.MergeBidAsk(bids, asks, midpoint: tickType == HistoricalTickType.MidPoint);
            // Example: with count 500, one hour giving 120 ticks and four hours giving 600, the
            // loop stops after the second round.
            if (ticks.Count >= count || span >= CtraderConstants.MaxTickWindow) break;
            span *= 4d;
        }

        // Keeps the last count entries. A count of 0 returns an empty list.
        return ticks.Count <= count ? ticks : ticks.Slice(ticks.Count - count, count);
    }
}
