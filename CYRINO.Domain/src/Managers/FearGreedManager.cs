/*
 * Builds fear-and-greed readings from CNN data or from daily price history for a fixed symbol set,
 * and streams live prices for those symbols. LoadHistoryAsync resolves each symbol to a USD
 * contract and loads its daily bars through the cache, falling back to the broker on a miss. It
 * returns per-symbol series alongside per-symbol errors. Compute and WatchPricesAsync both take
 * that history: Compute passes it to a helper with the given last prices and the current UTC time,
 * while WatchPricesAsync subscribes to quotes for every series contract and merges their changing
 * prices into one stream.
 */
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using DrabeTia.Exceptions;
using DrabeTia.Mapper.Domain;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.FearGreed;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Contracts;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class FearGreedManager(
    IBrokerClient brokerClient,
    IContractManager contractManager,
    ICacheManager cacheManager,
    IMarketDataManager marketDataManager,
    ICnnApiClient cnnApiClient,
    TimeProvider timeProvider,
    ILogger<FearGreedManager> logger
) : IFearGreedManager
{
    public Task<FearGreedDto> LoadCnnAsync(CancellationToken cancellationToken = default) =>
        cnnApiClient.GetFearGreedAsync(cancellationToken: cancellationToken);

    /// <summary>
    /// Symbols load concurrently, and a failing symbol only adds its message to errors. The result
    /// can therefore be partial, and the method throws only when no symbol succeeded.
    /// </summary>
    public async Task<FearGreedHistoryDto> LoadHistoryAsync(
        CancellationToken cancellationToken = default
    )
    {
        // Concurrent dictionaries are needed because every symbol's lambda runs in parallel and
        // writes here.
        ConcurrentDictionary<string, FearGreedSeriesDto> series = new();
        ConcurrentDictionary<string, string> errors = new();

        await Task.WhenAll(
            FearGreedConstants.Symbols.Select(async symbol =>
            {
                try
                {
                    ContractSearchRequest request = FearGreedHelpers.GetSearchRequest(symbol);
                    IReadOnlyList<ContractDetailsDto> details = await contractManager.SearchAsync(
                        request,
                        cancellationToken
                    );
                    // Takes the first result with the requested security type and USD currency. If
                    // none matches, the throw is caught below and recorded as that symbol's error.
                    ContractDto contract =
                        details
                            .Select(x => x.Contract)
                            .FirstOrDefault(x =>
                                x.SecurityType == request.SecurityType && x.Currency == "USD"
                            )
                        ?? throw new DrabeTiaBadRequestException(
                            ValidationCodes.FearGreedValidationCodes.ContractNotFound.GetValidationMessage(
                                symbol
                            )
                        );

                    // The key combines instrument id, daily timeframe, non-RTH bars and the
                    // history duration, so any caller requesting the same bars shares the entry.
                    // The final argument is a predicate that holds only for non-empty bar lists.
                    CachedDto<List<BarEntity>> cached = await cacheManager.GetOrFetchAsync(
                        CacheType.ChartBars,
                        BarHelpers.GetCacheKey(
                            ContractHelpers.GetInstrumentId(contract),
                            ChartTimeframe.OneDay,
                            useRth: false,
                            FearGreedConstants.HistoryDuration
                        ),
                        ChartTimeframeHelpers.GetCacheTtl(ChartTimeframe.OneDay),
                        async ct =>
                            (
                                await brokerClient.GetBarsAsync(
                                    contract,
                                    ChartTimeframe.OneDay,
                                    FearGreedConstants.HistoryDuration,
                                    BarSource.Trades,
                                    useRegularTradingHours: false,
                                    cancellationToken: ct
                                )
                            ).ToMappedList<BarDto, BarEntity>(),
                        cancellationToken,
                        x => x.Count > 0
                    );

                    // Cached entities are mapped back to DTOs, and the cache's fetch time and
                    // staleness flag travel with the series.
                    series[symbol] = new()
                    {
                        Contract = contract,
                        Bars = cached.Value.ToMappedList<BarEntity, BarDto>(),
                        FetchedAt = cached.FetchedAt,
                        IsStale = cached.IsStale,
                    };
                }
                catch (Exception e) when (e is not OperationCanceledException)
                {
                    // Cancellation is excluded by the filter, so it escapes WhenAll instead of
                    // becoming a per-symbol error.
                    logger.LogCaught(e, LogLevel.Warning, nameof(LoadHistoryAsync));
                    errors[symbol] = e.Message;
                }
            })
        );

        // Keeps a cancelled call from returning a partial result even when no symbol task observed
        // the token.
        cancellationToken.ThrowIfCancellationRequested();

        // An empty series means every symbol failed, and the error names all of them. Otherwise
        // both maps are copied into plain dictionaries.
        return series.IsEmpty
            ? throw new DrabeTiaBadRequestException(
                ValidationCodes.FearGreedValidationCodes.HistoryUnavailable.GetValidationMessage(
                    string.Join(", ", FearGreedConstants.Symbols)
                )
            )
            : new()
            {
                Series = new Dictionary<string, FearGreedSeriesDto>(series),
                Errors = new Dictionary<string, string>(errors),
            };
    }

    public FearGreedDto Compute(
        FearGreedHistoryDto history,
        IReadOnlyDictionary<string, double> lastPrices
    ) => FearGreedHelpers.Compute(history, lastPrices, timeProvider.GetUtcNow());

    /// <summary>
    /// Uses a linked stop source so the finally block can end every subscription when the consumer
    /// stops enumerating, even if the caller's token was never cancelled.
    /// </summary>
    public async IAsyncEnumerable<FearGreedPriceDto> WatchPricesAsync(
        FearGreedHistoryDto history,
        [EnumeratorCancellation] CancellationToken cancellationToken = default
    )
    {
        using CancellationTokenSource stop = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken
        );

        // The writer is never completed, so reading ends only through cancellation or the consumer
        // leaving. Because the channel is unbounded, TryWrite does not drop prices.
        Channel<FearGreedPriceDto> prices = Channel.CreateUnbounded<FearGreedPriceDto>(
            new() { SingleReader = true }
        );

        // Passing CancellationToken.None makes every task start, leaving cancellation to the catch
        // blocks inside.
        List<Task> subscriptions = history
            .Series.Select(x =>
                Task.Run(
                    async () =>
                    {
                        try
                        {
                            double? last = null;

                            await foreach (
                                QuoteDto quote in marketDataManager
                                    .SubscribeQuotesAsync(
                                        x.Value.Contract,
                                        stop.Token,
                                        QuoteExtras.None,
                                        "Fear & Greed"
                                    )
                                    .ConfigureAwait(false)
                            )
                            {
                                // Skips quotes whose last price is null, zero or negative.
                                if (quote.Last is not > 0)
                                {
                                    continue;
                                }

                                // Forwards only changes. For example, quotes 101.5, 101.5, 102
                                // write 101.5 and then 102.
                                if (quote.Last != last)
                                {
                                    last = quote.Last;

                                    prices.Writer.TryWrite(new(x.Key, last.Value));
                                }
                            }
                        }
                        catch (OperationCanceledException e) when (stop.IsCancellationRequested)
                        {
                            // Cancellation from the stop source is logged as cancelled. Any other
                            // failure is logged as a warning and ends only this symbol's stream.
                            logger.LogCancelled(e, nameof(WatchPricesAsync));
                        }
                        catch (Exception e)
                        {
                            logger.LogCaught(e, LogLevel.Warning, nameof(WatchPricesAsync));
                        }
                    },
                    CancellationToken.None
                )
            )
            .ToList();

        try
        {
            await foreach (
                FearGreedPriceDto price in prices.Reader.ReadAllAsync(cancellationToken)
                    .ConfigureAwait(false)
            )
            {
                yield return price;
            }
        }
        finally
        {
            // Cancelling first lets the subscription loops finish, so waiting on them can complete
            // before the enumerator is disposed.
            await stop.CancelAsync().ConfigureAwait(false);
            await Task.WhenAll(subscriptions).ConfigureAwait(false);
        }
    }
}
