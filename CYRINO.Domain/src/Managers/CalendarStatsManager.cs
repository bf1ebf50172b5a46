/*
 * Builds statistics on how a contract's price moved around an economic release. The async path
 * checks the request and works out the release moment. Then, holding one of two semaphore slots,
 * it loads daily bars for the release date. It also loads intraday bars around the release when
 * the release time is known, already past and within trading hours, and hands everything to
 * CalendarStatsHelpers.Build. A synchronous variant answers only from the chart manager's cache,
 * and the hours lookups fall back to built-in schedules on a null result or any failure other than
 * cancellation.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class CalendarStatsManager : ICalendarStatsManager
{
    private IChartManager _chartManager;
    private TimeProvider _timeProvider;

    /// <summary>
    /// Lets at most two GetReleaseStatsAsync calls fetch bars at the same time; further callers
    /// wait in WaitAsync until a slot is released.
    /// </summary>
    private readonly SemaphoreSlim _gate = new SemaphoreSlim(2, 2);

    private ILogger<CalendarStatsManager> _logger;
    /// <summary>
    /// Trade-day time zone, read once at construction and passed to the daily request and to Build
    /// in both stats paths.
    /// </summary>
    private readonly TimeZoneInfo _zone;

    public CalendarStatsManager(IChartManager chartManager, TimeProvider timeProvider, ILogger<CalendarStatsManager> logger)
    {
        _chartManager = chartManager;
        _timeProvider = timeProvider;
        _logger = logger;
        _zone = TradeJournalHelpers.GetTradeDayTimeZone();
    }

    public async Task<CalendarEventStatsDto> GetReleaseStatsAsync(GetEconomicReleaseStatsRequest request, CancellationToken cancellationToken = default)
    {
        request.Validate();
        var release = request.Release;
        var contract = request.Contract;

        var moment = EconomicReleaseTimeHelpers.GetReleaseTime(release);

        // The wait sits before the try block, so Release in finally runs only after a slot was
        // really acquired; a cancellation while waiting throws without changing the count.
        await _gate.WaitAsync(cancellationToken);

        try
        {
            var daily = await _chartManager.GetBarsBetweenAsync(CalendarStatsHelpers.GetDailyRequest(contract, release.Date, _zone), cancellationToken);

            // The && short-circuits: with no known release time, trading hours are not fetched and
            // the release is not treated as outside hours.
            var outside = moment.HasValue && ReleaseStatsHelpers.IsOutsideHours(await GetTradingHoursAsync(contract, cancellationToken), moment);

            // Stays empty for a future release, an unknown time, or a release outside trading
            // hours, and Build then receives an empty list.
            var intraday = Array.Empty<BarDto>() as IReadOnlyList<BarDto>;
            
            if (moment is { } t && t < _timeProvider.GetUtcNow() && !outside)
                intraday = await _chartManager.GetBarsBetweenAsync(CalendarStatsHelpers.GetIntradayRequest(contract, t), cancellationToken);

            // Now is read again here, after the fetches, rather than reusing the value from the
            // intraday check.
            var stats = CalendarStatsHelpers.Build(contract.Symbol, release.Date, moment, daily, intraday, _timeProvider.GetUtcNow(), _zone);

            stats.IsOutsideHours = outside;

            return stats;
        }
        finally
        {
            _gate.Release();
        }
    }

    public CalendarEventStatsDto? GetCachedReleaseStats(GetEconomicReleaseStatsRequest request)
    {
        request.Validate();

        var release = request.Release;
        var contract = request.Contract;
        var moment = EconomicReleaseTimeHelpers.GetReleaseTime(release);
        var now = _timeProvider.GetUtcNow();

        // Unlike the async path, a release with no time or one not yet passed gives null rather
        // than stats without intraday bars.
        if (moment is not { } m || m >= now) return null;

        var daily = _chartManager.GetCachedBarsBetween(CalendarStatsHelpers.GetDailyRequest(contract, release.Date, _zone));

        if (daily is null) return null;

        var intraday = _chartManager.GetCachedBarsBetween(CalendarStatsHelpers.GetIntradayRequest(contract, m));
        
        // A cache miss on either range gives null; IsOutsideHours is left unset on this path.
        if (intraday is null) return null;

        return CalendarStatsHelpers.Build(contract.Symbol, release.Date, moment, daily, intraday, now, _zone);
    }

    public async Task<TradingScheduleDto?> GetTradingHoursAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        try
        {
            // A null schedule from the chart manager is replaced by the fallback, so the method
            // returns null only if GetFallbackSchedule does.
            return await _chartManager.GetTradingHoursAsync(contract, false, cancellationToken) ?? ReleaseStatsHelpers.GetFallbackSchedule();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // The filter lets cancellation propagate; any other failure is logged as a warning and
            // answered with the fallback schedule.
            _logger.LogCaught(ex, LogLevel.Warning, nameof(GetTradingHoursAsync));

            return ReleaseStatsHelpers.GetFallbackSchedule();
        }
    }

    public async Task<TradingScheduleDto?> GetRegularHoursAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        try
        {
            // Same rules as GetTradingHoursAsync, but the fallback is the regular-session
            // schedule.
            return await _chartManager.GetRegularHoursAsync(contract, cancellationToken) ?? ReleaseStatsHelpers.GetFallbackRegularSchedule();
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            _logger.LogCaught(ex, LogLevel.Warning, nameof(GetRegularHoursAsync));

            return ReleaseStatsHelpers.GetFallbackRegularSchedule();
        }
    }
}
