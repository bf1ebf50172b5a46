/*
 * Serves footprint data for a resolved contract: tick size from cached contract details, a
 * historical trade batch that is also written to a trade tape, reads of recorded tape ranges after
 * pruning, and a live stream of trades classified by side. The live stream drives its loop with
 * Last ticks and, from the first Last tick on, runs a bid/ask subscription in the background whose
 * latest quote is shared through a box and read at classification. Live trades are recorded and
 * appended to the tape repository in spans, with a final append when enumeration ends. Every
 * public method rejects an unresolved contract before doing any work.
 */
using System.Runtime.CompilerServices;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Charts;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Orchestrates live trade-by-trade footprint delivery: historical trades, classified live stream,
/// recorded trade tape, and tick size discovery.
/// </summary>
/// <param name="brokerClient">Broker gateway client.</param>
/// <param name="cacheManager">Cache manager (min-tick discovery).</param>
/// <param name="marketDataManager">Market-data manager (Last ticks, stream registry).</param>
/// <param name="tapeRepository">Trade-tape repository.</param>
/// <param name="timeProvider">UTC time source.</param>
/// <param name="logger">The logger.</param>
public class FootprintManager(IBrokerClient brokerClient, ICacheManager cacheManager, IMarketDataManager marketDataManager, IFootprintTapeRepository tapeRepository, TimeProvider timeProvider, ILogger<FootprintManager> logger) : IFootprintManager
{
    #region IFootprintManager Implementation

    /// <inheritdoc />
    public async Task<double> GetTickSizeAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        if (!contract.IsResolved())
            throw new DrabeTiaBadRequestException(Contracts.Enums.ValidationCodes.ContractValidationCodes.ValidationContractNotResolved.GetValidationMessage());

        // On a cache miss, searches the broker for the contract and keeps the result whose
        // instrument id matches; the last argument is the predicate x is not null.
        var details = await cacheManager.GetOrFetchAsync<ContractDetailsDto>(
            CacheType.Contracts,
            ContractHelpers.GetTradingHoursCacheKey(contract.GetInstrumentId()),
            CacheConstants.TradingHoursTtl,
            async ct => (await brokerClient.SearchContractsAsync(contract, ct)).FirstOrDefault(x => x.Contract.GetInstrumentId() == contract.GetInstrumentId()),
            cancellationToken,
            x => x is not null);

        // When no details are found, a MinTick of 0 is what reaches GetTickSize.
        return FootprintHelpers.GetTickSize(details.Value?.MinTick ?? 0);
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<TickByTickDto>> GetTradesAsync(GetFootprintTradesRequest request, CancellationToken cancellationToken = default)
    {
        if (!request.Contract.IsResolved())
            throw new DrabeTiaBadRequestException(Contracts.Enums.ValidationCodes.ContractValidationCodes.ValidationContractNotResolved.GetValidationMessage());

        // Asks for up to 1000 trade ticks ending at request.Before.
        var trades = await brokerClient.GetHistoricalTicksAsync(request.Contract, HistoricalTickType.Trades, 1000, request.Before, false, cancellationToken).ConfigureAwait(false);
        // Keeps ticks strictly before Before with a positive price, sorted by time, in unix
        // seconds, with every row's side set to Buy.
        var rows = trades.Where(x => x.Time < request.Before && x.Price > 0).OrderBy(x => x.Time).Select(x => new FootprintTapeTradeDto(x.Time.ToUnixTimeSeconds(), x.Price, (double)x.Size, FootprintSide.Buy)).ToList();

        // Tape only what is behind the settle cutoff.
        DateTimeOffset settledEnd = timeProvider.GetUtcNow() - FootprintConstants.TapeHistoricalSettle;
        // Uses the earlier of Before and now minus the settle delay; with Before at 12:00 and a
        // cutoff of 11:58, the taped range ends at 11:58.
        DateTimeOffset end = request.Before < settledEnd ? request.Before : settledEnd;
        if (rows.Count > 0 && rows[0].Time < end)
            tapeRepository.Append(request.Contract.ConId, rows[0].Time, end, rows);

        // Callers get the unfiltered broker ticks, not the taped rows.
        return trades;
    }

    /// <inheritdoc />
    public Task<IReadOnlyList<FootprintTapeRangeDto>> GetRecordedTradesAsync(ContractDto contract, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
    {
        if (!contract.IsResolved())
            throw new DrabeTiaBadRequestException(Contracts.Enums.ValidationCodes.ContractValidationCodes.ValidationContractNotResolved.GetValidationMessage());

        // Runs the repository work on the thread pool; the token only keeps the task from
        // starting.
        return Task.Run<IReadOnlyList<FootprintTapeRangeDto>>(() =>
        {
            // Keep the last 30 days within a 2 GB budget.
            DateOnly today = DateOnly.FromDateTime(timeProvider.GetUtcNow().UtcDateTime);
            // 1L << 31 is 2,147,483,648 bytes; data older than today minus 30 days is the prune
            // cutoff.
            tapeRepository.Prune(today.AddDays(-30), 1L << 31);

            return tapeRepository.Get(contract.ConId, from, to);
        }, cancellationToken);
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<FootprintTradeDto> SubscribeTradesAsync(ContractDto contract, Action<Exception>? quotesFailed = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Linked so the finally block can stop both subscriptions whether the caller cancels or
        // simply stops enumerating.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The background quote loop writes and the enumerator reads this box, both through
        // Volatile to see the newest tick.
        var quote = new StrongBox<TickByTickDto?>();

        Task QuoteLoopAsync()
        {
            async Task Parse()
            {
                try
                {
                    // Only quotes with both bid and ask positive replace the stored quote.
                    await foreach (var tick in marketDataManager.SubscribeTickByTickAsync(contract, TickByTickType.BidAsk, stop.Token).ConfigureAwait(false))
                        if (tick.BidPrice > 0 && tick.AskPrice > 0)
                            Volatile.Write(ref quote.Value, tick);
                }
                catch (Exception ex)
                {
                    logger.LogCaught(ex, LogLevel.Warning, nameof(SubscribeTradesAsync));
                    // After a failure, classification receives a null quote.
                    Volatile.Write(ref quote.Value, null);

                    // Failures that arrive during shutdown are logged but not reported to the
                    // caller.
                    if (!stop.IsCancellationRequested)
                        quotesFailed?.Invoke(ex);
                }
            }

            // Started with CancellationToken.None so the task always exists and can be awaited in
            // finally.
            return Task.Run(Parse, CancellationToken.None);
        }

        await using var tape = marketDataManager.SubscribeTickByTickAsync(contract, TickByTickType.Last, stop.Token).GetAsyncEnumerator(stop.Token);
        Task? quoteLoop = null;

        // Recording starts one second after the first trade, so a partially seen first second is not taped.
        DateTimeOffset? recordingStarted = null;
        DateTimeOffset recordingRangeEnd = DateTimeOffset.MinValue;
        List<FootprintTapeTradeDto> recording = [];
        double? lastPrice = null;
        FootprintSide lastSide = FootprintSide.Buy;

        try
        {
            while (await tape.MoveNextAsync().ConfigureAwait(false))
            {
                TickByTickDto t = tape.Current;
                // The quote loop starts on the first Last tick, so a stream that yields nothing
                // never starts it.
                quoteLoop ??= QuoteLoopAsync();

                // Skipping here keeps invalid ticks out of lastPrice and lastSide.
                if (t.Price <= 0 || t.Size <= 0)
                    continue;

                FootprintTradeDto trade = FootprintHelpers.Classify(t, Volatile.Read(ref quote.Value), lastPrice, lastSide);
                lastPrice = trade.Price;
                lastSide = trade.Side;

                // The first valid trade sets the start one second later: a trade at 10:00:00.4
                // gives 10:00:01.4, and earlier trades are yielded but not recorded.
                DateTimeOffset started = recordingStarted ??= trade.Time.AddSeconds(1);
                if (trade.Time >= started)
                {
                    // Flush the recorded span once it covers the live flush interval.
                    if (trade.Time - started >= FootprintConstants.TapeLiveFlushInterval)
                    {
                        // The span from started to this trade's time is appended with the recorded
                        // trades before it, and the next span starts at this trade.
                        tapeRepository.Append(contract.ConId, started, trade.Time, recording.TakeBefore(trade.Time));
                        recordingStarted = trade.Time;
                    }

                    recording.Add(trade.ToTapeTrade());
                    // Tracks the latest recorded time for the final append.
                    if (trade.Time > recordingRangeEnd)
                        recordingRangeEnd = trade.Time;
                }

                yield return trade;
            }
        }
        finally
        {
            // Cancelling ends the quote loop before the last append and the await below.
            stop.Cancel();
            // Appends the remaining span only if a recorded trade is later than the current span
            // start.
            if (recordingStarted is { } end && recordingRangeEnd > end)
                tapeRepository.Append(contract.ConId, end, recordingRangeEnd, recording.TakeBefore(recordingRangeEnd));

            // Awaiting keeps the quote loop from outliving the disposed token source.
            if (quoteLoop is not null)
                await quoteLoop.ConfigureAwait(false);
        }
    }

    #endregion
}
