using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure rules of the release stats: cache key, pruning, and the backfill budget.
/// </summary>
public static class ReleaseStatsHelpers
{
    /// <summary>
    /// About three years, counted back from today's date.
    /// </summary>
    private const int RetentionDays = 1095;
    private const int MinimumReleasesForAverage = 10;
    private const int BackfillAllowance = 30;
    private const int BackfillBatch = 15;

    /// <summary>
    /// Callers compare and key by this form, so " es " and "ES" share one cache entry and one
    /// label.
    /// </summary>
    public static string NormalizeSymbol(string symbol) => symbol.Trim().ToUpperInvariant();

    /// <summary>
    /// The parts are joined with "|", so a country or name that itself holds "|" could make two
    /// events share one key.
    /// </summary>
    public static string GetCacheKey(string symbol, EconomicEventKeyDto economicEvent)
        => string.Join("|", "releasestats", NormalizeSymbol(symbol), economicEvent.Country, economicEvent.Name);

    /// <summary>
    /// The cut-off is inclusive: a release exactly 1095 days before today is kept.
    /// </summary>
    public static List<ReleaseStatsEntryDto> Prune(IEnumerable<ReleaseStatsEntryDto> entries, DateOnly today)
        => entries.Where(x => x.Release.Date >= today.AddDays(-RetentionDays)).ToList();

    /// <summary>
    /// The measured count of the shown averages: the smaller of the 15m and 30m counts.
    /// </summary>
    public static int GetMeasuredCount(CalendarStatsAveragesDto averages)
        => Math.Min(averages.Up.Change15.Of, averages.Up.Change30.Of);

    /// <summary>
    /// Enough measured releases for averages.
    /// </summary>
    public static bool HasCalendarAverages(CalendarStatsAveragesDto averages)
        => GetMeasuredCount(averages) >= MinimumReleasesForAverage;

    /// <summary>
    /// The earliest moment the next backfill request fits the historical budget: the
    /// background backfill may use 30 of the requests within the historical window.
    /// </summary>
    public static DateTimeOffset GetBackfillBudgetFreeAt(IEnumerable<DateTimeOffset> sent, DateTimeOffset now)
    {
        // Only sends younger than the window count; sorted oldest first so the index from the end
        // picks the right send.
        List<DateTimeOffset> recent = sent
            .Where(x => now - x < MarketDataConstants.HistoricalWindow)
            .OrderBy(x => x)
            .ToList();
        // Example: with 30 recent sends, recent[^30] is the oldest of them, so the budget frees
        // when it leaves the window.
        int backfillAllowance = BackfillAllowance;
        // With fewer than 30 sends in the window a request may go now.
        return recent.Count >= backfillAllowance
            ? recent[^backfillAllowance] + MarketDataConstants.HistoricalWindow
            : now;
    }

    /// <summary>
    /// A calendar event with no parseable time text cannot be placed against the session, so it has
    /// no 15m/30m moves.
    /// </summary>
    public static bool HasClockTime(CalendarEventDto item)
        => EconomicReleaseTimeHelpers.ParseTime(item.TimeText) is not null;

    /// <summary>
    /// The background backfill's queue: the newest releases with a known clock time inside
    /// the trading hours and already final, deduplicated per event, at most 15.
    /// </summary>
    public static IReadOnlyList<EconomicReleaseDto> GetBackfillCandidates(
        IEnumerable<EconomicReleaseDto> releases, DateTimeOffset now, TimeZoneInfo zone, TradingScheduleDto schedule)
        => releases
            .Select(x => new { Release = x, At = EconomicReleaseTimeHelpers.GetReleaseTime(x) })
            .Where(x => x.At is not null && !IsOutsideHours(schedule, x.At)
                && now >= CalendarStatsHelpers.GetFinalAt(x.Release.Date, x.At, zone))
            .OrderByDescending(x => x.At)
            .DistinctBy(x => CalendarStatsHelpers.GetKey(string.Empty, x.Release))
            .Take(BackfillBatch)
            .Select(x => x.Release)
            .ToArray();

    /// <summary>
    /// Whether any release falls inside the trading hours: otherwise the background
    /// measurement has nothing to fetch.
    /// </summary>
    public static bool HasReleasesInHours(IEnumerable<EconomicReleaseDto> releases, TradingScheduleDto schedule)
        => releases.Any(x => EconomicReleaseTimeHelpers.GetReleaseTime(x) is { } release && !IsOutsideHours(schedule, release));

    /// <summary>
    /// Whether the view is short of measured releases and has releases inside the
    /// trading hours to measure.
    /// </summary>
    public static bool NeedsBackfill(IEnumerable<EconomicReleaseDto> releases, CalendarStatsAveragesDto averages, TradingScheduleDto schedule)
        => !HasCalendarAverages(averages) && HasReleasesInHours(releases, schedule);

    /// <summary>
    /// Whether a release moment is before the session opens, during a pause, or after the
    /// session closes: such releases have no 15m/30m moves. Unknown time counts as within.
    /// </summary>
    public static bool IsOutsideHours(this TradingScheduleDto schedule, DateTimeOffset? moment)
        => moment is { } value && !TradingHoursHelpers.IsTrading(schedule, value);

    /// <summary>
    /// The same for the release time of a calendar event.
    /// </summary>
    public static bool IsOutsideHours(this TradingScheduleDto schedule, CalendarEventDto item)
        => IsOutsideHours(schedule, EconomicReleaseTimeHelpers.GetReleaseTime(item.Date, item.TimeText, null));

    /// <summary>
    /// Inside the trading hours but outside the regular hours (the pre/post-market extension).
    /// </summary>
    public static bool IsExtendedHours(TradingScheduleDto tradingHours, TradingScheduleDto regularHours, CalendarEventDto item)
        => !IsOutsideHours(tradingHours, item) && IsOutsideHours(regularHours, item);

    /// <summary>Monday to Friday with the fallback session in the trade-day time zone,
    /// used while the real sessions are not loaded.</summary>
    public static TradingScheduleDto GetFallbackSchedule()
        => GetWeekdaySchedule(CalendarStatsConstants.FallbackSessionStart, CalendarStatsConstants.FallbackSessionLength);

    /// <summary>Monday to Friday with the fallback regular session in the trade-day time zone,
    /// used while the contract detail is not loaded.</summary>
    public static TradingScheduleDto GetFallbackRegularSchedule()
        => GetWeekdaySchedule(CalendarStatsConstants.FallbackRegularSessionStart, CalendarStatsConstants.FallbackRegularSessionLength);

    /// <summary>
    /// Saturday and Sunday get no entry in Week, so those days have no session at all.
    /// </summary>
    private static TradingScheduleDto GetWeekdaySchedule(TimeOnly start, TimeSpan length)
    {
        // One list instance is shared by every weekday entry.
        IReadOnlyList<TradingSessionDto> session = [new TradingSessionDto { Start = start, Length = length }];
        return new TradingScheduleDto
        {
            Zone = TradeJournalHelpers.GetTradeDayTimeZone(),
            Week = Enum.GetValues<DayOfWeek>()
                .Where(x => x is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
                .ToDictionary(x => x, _ => session),
        };
    }

    public static string FormatOutsideHoursNote(string symbol)
        => $"Released outside {NormalizeSymbol(symbol)}'s trading hours (incl. pre/post-market): no 15m/30m moves, so no averages.";

    public static string FormatOutsideHoursHistoryNote(string symbol)
        => $"Released outside {NormalizeSymbol(symbol)}'s trading hours (incl. pre/post-market): no 15m/30m moves, only the day changes.";

    public static string FormatCalendarAverageNote(CalendarStatsAveragesDto averages, bool isLong, string symbol)
    {
        // isLong picks the 30m window, otherwise the 15m one; up and down always come from the
        // same window.
        PriceMoveAverageDto up = isLong ? averages.Up.Change30 : averages.Up.Change15;
        PriceMoveAverageDto down = isLong ? averages.Down.Change30 : averages.Down.Change15;
        string window = isLong ? "30m" : "15m";
        return $"{window} change after the release: {up.Count} up, {down.Count} down of {CalendarStatsHelpers.FormatAverageCount(up.Of)} on {NormalizeSymbol(symbol)}. "
            + "Avg up is the mean of the moves up, Avg down of the moves down.";
    }

    /// <summary>
    /// The count shown is the smaller of the 15m and 30m counts, the same one HasCalendarAverages
    /// tests.
    /// </summary>
    public static string FormatMissingAveragesNote(CalendarStatsAveragesDto averages, string symbol)
        => $"Averages need {MinimumReleasesForAverage} measured releases "
            + $"({GetMeasuredCount(averages)} so far). Open History to measure them (click). "
            + $"While connected they are also measured slowly in the background, on {NormalizeSymbol(symbol)}.";

    public static string FormatBackfillStarted(string symbol)
        => $"Release averages: background measuring started, on {NormalizeSymbol(symbol)}, for the events the calendar shows.";

    public static string FormatBackfillStopped(int fromCache, int fromIb)
        => $"Release averages: background measuring stopped ({fromCache} from cache, {fromIb} from IB this connection).";

    /// <summary>
    /// Each noun is singular only for exactly 1; zero reads as plural.
    /// </summary>
    public static string FormatBackfillQueued(int watched, int shortEvents, int releases)
        => $"Release averages: {watched} event{(watched == 1 ? string.Empty : "s")} shown, {shortEvents} short of {MinimumReleasesForAverage} measured releases, {releases} cached "
            + $"release{(releases == 1 ? string.Empty : "s")} to measure.";

    public static string FormatBackfillPass(int fromCache, int fromIb, int failed, string firstError, int stillShort)
    {
        // The total is the sum of both sources; failed releases are not in it.
        string note = $"Release averages: measured {fromCache + fromIb} ({fromCache} from cache, {fromIb} from IB)";
        string failedNote = failed > 0 ? $", {failed} failed (first: {firstError})" : string.Empty;
        // Zero or a negative stillShort both read as done.
        string remaining = stillShort <= 0
            ? "; nothing left to measure."
            : $"; {stillShort} event{(stillShort == 1 ? string.Empty : "s")} still short (no more cached releases to measure).";
        return note + failedNote + remaining;
    }

    /// <summary>
    /// Past or present freeAt means the budget is free, so the wait is for other pending requests.
    /// Minutes round up with a floor of 1, e.g. 10.2 min left shows 11, 20 s shows 1.
    /// </summary>
    public static string FormatBackfillWaiting(int pending, DateTimeOffset freeAt, DateTimeOffset now)
        => freeAt > now
            ? $"Release averages: waiting, the background share of IB's historical budget is "
                + $"used ({BackfillAllowance:0} "
                + $"requests per {MarketDataConstants.HistoricalWindow.TotalMinutes:0} min); "
                + $"going on in about {Math.Max(1, Math.Ceiling((freeAt - now).TotalMinutes)):0} min."
            : $"Release averages: waiting for IB, {pending} historical "
                + $"request{(pending == 1 ? string.Empty : "s")} of charts or History pending (they go first).";
}
