using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using DrabeTia.Mapper.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Charts;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Bars and trading hours for the charts: history through the broker and the bar cache, the last
/// answers kept in memory for the non-blocking peeks, live bars and prices as streams.
/// </summary>
public class ChartManager(
    IBrokerClient brokerClient,
    ICacheManager cacheManager,
    IMarketDataManager marketDataManager,
    TimeProvider timeProvider,
    ILogger<ChartManager> logger) : IChartManager
{
    /// <summary>
    /// Last result per chart view, keyed by instrument, timeframe, trading-hours flag, period and
    /// time zone, so that GetCachedBars can answer without waiting.
    /// </summary>
    private readonly ConcurrentDictionary<string, ChartBarsDto> _charts = new();
    /// <summary>
    /// Keyed without period, zone or duration. It holds only the completed bars from the latest
    /// GetBarsAsync for that instrument, timeframe and hours flag, whichever period loaded them.
    /// </summary>
    private readonly ConcurrentDictionary<string, IReadOnlyList<BarDto>> _loaded = new();
    /// <summary>
    /// Each schedule is stored with the time it was read, so it can be checked against
    /// TradingHoursTtl. Fallback schedules are never stored here.
    /// </summary>
    private readonly ConcurrentDictionary<(string Id, bool RegularOnly), (TradingScheduleDto Schedule, DateTimeOffset At)> _hours = new();

    public async Task<ChartBarsDto> GetBarsAsync(GetBarsRequest request, CancellationToken cancellationToken = default)
    {
        var now = timeProvider.GetUtcNow();
        var range = ChartPeriodHelpers.GetRange(request.Period, request.Timeframe, now, request.TimeZone);
        string id = request.Contract.GetInstrumentId();
        // The cache key includes range.Duration, so periods that need different spans of history
        // don't share an entry.
        var cached = await cacheManager.GetOrFetchAsync(
            CacheType.ChartBars,
            BarHelpers.GetCacheKey(id, request.Timeframe, request.UseRegularTradingHours, range.Duration),
            ChartTimeframeHelpers.GetCacheTtl(request.Timeframe),
            async ct => (await brokerClient.GetBarsAsync(request.Contract, request.Timeframe, range.Duration, BarSource.Trades,
                request.UseRegularTradingHours, cancellationToken: ct)).ToMappedList<BarDto, BarEntity>(),
            cancellationToken,
            x => x.Count > 0);

        // Only completed bars: the one still building ends after now.
        var length = ChartTimeframeHelpers.GetBarLength(request.Timeframe);
        // The filter runs on every read against the current time, so a cached list still drops the
        // bar that is building. With five-minute bars at 10:07, the 10:05 bar ends at 10:10 and is
        // left out, while the 10:00 bar ends at 10:05 and is kept.
        var bars = cached.Value.ToMappedList<BarEntity, BarDto>().Where(x => x.Time + length <= now).OrderBy(x => x.Time).ToList();
        var result = new ChartBarsDto
        {
            Bars = bars,
            FetchedAt = cached.FetchedAt,
            IsStale = cached.IsStale,
            Error = cached.Error,
            From = range.From,
            LimitedTo = range.LimitedTo,
        };
        // Both maps are overwritten on every call, including stale or failed results. With
        // concurrent calls for the same key, the last one to finish wins.
        _charts[GetChartKey(request)] = result;
        _loaded[BarHelpers.GetCacheKey(id, request.Timeframe, request.UseRegularTradingHours)] = bars;
        return result;
    }

    public ChartBarsDto? GetCachedBars(GetBarsRequest request) => _charts.GetValueOrDefault(GetChartKey(request));

    public async Task<IReadOnlyList<BarDto>> GetOlderBarsAsync(GetOlderBarsRequest request, CancellationToken cancellationToken = default)
    {
        var bars = await brokerClient.GetBarsAsync(request.Contract, request.Timeframe, ChartTimeframeHelpers.GetPageDuration(request.Timeframe), BarSource.Trades,
            request.UseRegularTradingHours, request.Before, cancellationToken);
        // Bars at or after Before are dropped, so a page never overlaps the bar at Before.
        return [.. bars.Where(x => x.Time < request.Before).OrderBy(x => x.Time)];
    }

    public async Task<IReadOnlyList<BarDto>> GetBarsBetweenAsync(GetBarsBetweenRequest request, CancellationToken cancellationToken = default)
    {
        // The request ends at To and spans at least To - From. CutToSpan then trims whatever the
        // broker returns outside that span.
        var bars = await brokerClient.GetBarsAsync(request.Contract, request.Timeframe, BarHelpers.GetSpanDuration(request.To - request.From),
            BarSource.Trades, request.UseRegularTradingHours, request.To, cancellationToken);
        return BarHelpers.CutToSpan(bars, request.From, request.To, request.Timeframe);
    }

    /// <summary>
    /// Makes no broker call. Returns empty when nothing is loaded for this key, and returns only
    /// what the last load covered, so a span outside it comes back partial or empty.
    /// </summary>
    public IReadOnlyList<BarDto> GetCachedBarsBetween(GetBarsBetweenRequest request) =>
        _loaded.TryGetValue(BarHelpers.GetCacheKey(request.Contract.GetInstrumentId(), request.Timeframe, request.UseRegularTradingHours), out var bars)
            ? BarHelpers.CutToSpan(bars, request.From, request.To, request.Timeframe)
            : [];

    /// <summary>Null when the broker has no complete day before today.</summary>
    public async Task<ChartPreviousCloseDto?> GetPreviousCloseAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        // "Today" is taken in the trade-day zone, not in a chart's zone, so every caller sees the
        // same day boundary.
        var zone = TradeJournalHelpers.GetTradeDayTimeZone();
        var today = ChartPreviousCloseHelpers.GetToday(timeProvider.GetUtcNow(), zone);
        var bars = await GetBarsBetweenAsync(ChartPreviousCloseHelpers.GetRequest(contract, today, zone), cancellationToken);
        return ChartPreviousCloseHelpers.FromBars(bars, today, zone);
    }

    public async Task<double?> GetDailyVolatilityAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        var zone = TradeJournalHelpers.GetTradeDayTimeZone();
        var today = ChartPreviousCloseHelpers.GetToday(timeProvider.GetUtcNow(), zone);
        var bars = await GetBarsBetweenAsync(DailyVolatilityHelpers.GetRequest(contract, today, zone), cancellationToken);
        return DailyVolatilityHelpers.FromBars(bars, today, 20);
    }

    public Task<TradingScheduleDto> GetRegularHoursAsync(ContractDto contract, CancellationToken cancellationToken = default) =>
        GetTradingHoursAsync(contract, true, cancellationToken);

    /// <summary>The contract's sessions from its details; the fallback weekday session while they can't be read.</summary>
    public async Task<TradingScheduleDto> GetTradingHoursAsync(ContractDto contract, bool regularOnly, CancellationToken cancellationToken = default)
    {
        var key = (contract.GetInstrumentId(), regularOnly);
        var now = timeProvider.GetUtcNow();
        // Expired entries stay in the map until a successful read overwrites them.
        if (_hours.TryGetValue(key, out var known) && now - known.At < CacheConstants.TradingHoursTtl)
            return known.Schedule;

        TradingScheduleDto? schedule = null;
        try
        {
            var details = (await brokerClient.SearchContractsAsync(contract, cancellationToken)).FirstOrDefault();
            schedule = regularOnly ? details?.RegularSchedule : details?.TradingSchedule;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            logger.LogCaught(exception, LogLevel.Debug);
        }
        // The fallback is returned without being stored, so the next call asks the broker again.
        if (schedule == null)
            return regularOnly ? ReleaseStatsHelpers.GetFallbackRegularSchedule() : ReleaseStatsHelpers.GetFallbackSchedule();
        _hours[key] = (schedule, now);
        return schedule;
    }

    /// <summary>Null when there are no bars to draw.</summary>
    public async Task<SparklineDto?> GetSparklineAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        // This goes through GetBarsAsync, so it also replaces the cached five-minute, all-hours
        // bars of this contract that GetCachedBars and GetCachedBarsBetween read.
        var chart = await GetBarsAsync(new GetBarsRequest
        {
            Contract = contract,
            Timeframe = ChartTimeframe.FiveMinutes,
            Period = ChartPeriod.Auto,
            UseRegularTradingHours = false,
        }, cancellationToken);
        return SparklineHelpers.FromBars(chart.Bars, ChartTimeframeHelpers.GetBarLength(ChartTimeframe.FiveMinutes));
    }

    public IAsyncEnumerable<BarDto> SubscribeRealtimeBarsAsync(GetBarsRequest request, CancellationToken cancellationToken = default) =>
        brokerClient.SubscribeRealtimeBarsAsync(request.Contract, BarSource.Trades, request.UseRegularTradingHours, cancellationToken);

    public IAsyncEnumerable<BarDto> SubscribeLiveBarsAsync(GetBarsRequest request, CancellationToken cancellationToken = default) =>
        brokerClient.SubscribeLiveBarsAsync(request.Contract, request.Timeframe, cancellationToken);

    /// <summary>Trades tick by tick in the tick-by-tick modes, else last prices from the quote stream.</summary>
    public async IAsyncEnumerable<ChartPriceDto> SubscribeLivePricesAsync(GetBarsRequest request, ChartLiveUpdateMode mode,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // In tick mode the tick's own time is kept, and prices of zero or below are skipped.
        if (mode is ChartLiveUpdateMode.TickByTick or ChartLiveUpdateMode.TickByTickThrottled)
        {
            await foreach (var tick in brokerClient.SubscribeTickByTickAsync(request.Contract, TickByTickType.Last, cancellationToken))
                if (tick.Price > 0)
                    yield return new ChartPriceDto { Time = tick.Time, Price = tick.Price };
            yield break;
        }

        // last starts as null, so the first positive price is always emitted. After that, only
        // changes are forwarded.
        double? last = null;
        await foreach (var quote in marketDataManager.SubscribeQuotesAsync(request.Contract, cancellationToken, owner: "Chart"))
        {
            if (quote.Last is { } price && price > 0 && price != last)
            {
                last = price;
                // Quotes carry no time of their own here, so the local clock at receipt stands in
                // for it.
                yield return new ChartPriceDto { Time = timeProvider.GetUtcNow(), Price = price };
            }
        }
    }

    private static string GetChartKey(GetBarsRequest request) =>
        $"{BarHelpers.GetCacheKey(request.Contract.GetInstrumentId(), request.Timeframe, request.UseRegularTradingHours)}_{request.Period}_{request.TimeZone.Id}";
}
