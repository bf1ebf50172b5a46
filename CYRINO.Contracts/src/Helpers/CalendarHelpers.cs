/*
 * Request-side and settings-side calendar helpers. They turn a range or filter into dates, tags, a
 * JSON request body and Nasdaq calendar requests, and they build cache keys and the days to prune.
 * They also map sources to settings flags, widget ids and display names in both directions. The
 * key arrays here set the lookup priority for this class's JSON parsing, where an earlier key
 * beats a later one.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static partial class CalendarHelpers
{
    /// <summary>
    /// Used when no type list is available. ParseEvents also adds these after the supplied types,
    /// so the two known tags always resolve.
    /// </summary>
    public static IReadOnlyList<CalendarEventTypeDto> FallbackEventTypes { get; } =
        [
            new() { Tag = "wshe_ed", Name = "Earnings", Kind = CalendarEventKind.Earnings },
            new() { Tag = "wshe_bod", Name = "Board meeting", Kind = CalendarEventKind.BoardMeeting }
        ];
    private static readonly string[] TypeKeys = ["event_type", "type", "tag", "event_tag", "code", "id", "key"];
    private static readonly string[] NameKeys = ["display_name", "name", "title", "label", "description"];
    private static readonly string[] SymbolKeys = ["ticker", "symbol", "tickers", "local_symbol"];
    private static readonly string[] CompanyKeys = ["company", "company_name", "companyname", "issuer", "issuer_name", "long_name"];
    private static readonly string[] ConIdKeys = ["conid", "con_id", "contract_id", "ib_conid"];
    /// <summary>
    /// Tried in this order before any other field whose name contains "date".
    /// </summary>
    private static readonly string[] DateKeys = ["index_date", "event_date", "date", "earnings_date", "announce_date", "start_date", "meeting_date"];
    private static readonly string[] TimeKeys = ["time_of_day", "earnings_time", "announce_time", "announcement_time", "time", "timing", "session"];
    private static readonly string[] EventNameKeys = ["event_name", "description", "title"];
    private static readonly string[] ListKeys = ["events", "data", "results", "items"];
    /// <summary>
    /// "M/d/yyyy" reads month first, so "3/4/2025"-style text means March 4.
    /// </summary>
    private static readonly string[] DateFormats = ["yyyyMMdd", "yyyy-MM-dd", "yyyy/MM/dd", "M/d/yyyy"];

    /// <summary>
    /// The trade day in the trade-day time zone, which can differ from the machine's local date.
    /// </summary>
    public static DateOnly GetToday(this DateTimeOffset now)
    {
        return TradeJournalHelpers.GetTradeDay(now, TradeJournalHelpers.GetTradeDayTimeZone());
    }

    /// <summary>
    /// Weeks run Monday to Sunday; a Sunday goes back 6 days. A month runs from the 1st to its last
    /// day. Any unlisted range throws.
    /// </summary>
    public static (DateOnly Start, DateOnly End) GetDates(CalendarRange range, DateOnly today)
    {
        var week = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));

        return range switch
        {
            CalendarRange.ThisWeek => (week, week.AddDays(6)),
            CalendarRange.NextWeek => (week.AddDays(7), week.AddDays(13)),
            CalendarRange.ThisMonth => (new DateOnly(today.Year, today.Month, 1),
                new DateOnly(today.Year, today.Month, DateTime.DaysInMonth(today.Year, today.Month))),
            CalendarRange.Today => (today, today),
            _ => throw new ArgumentOutOfRangeException(nameof(range), range, null)
        };
    }

    /// <summary>
    /// Capped at 31 days whatever the end date. An end before the start gives an empty list.
    /// </summary>
    public static IReadOnlyList<DateOnly> GetDays(DateOnly start, DateOnly end)
    {
        var days = new List<DateOnly>();
        for (var day = start; day <= end && days.Count < 31; day = day.AddDays(1))
            days.Add(day);
        return days;
    }

    /// <summary>
    /// Keeps the tags of known types whose kind fits the filter; with no types, the fallbacks are
    /// used. If nothing matches, the fallbacks are filtered again. The Economic filter matches
    /// neither fallback, so it returns an empty list.
    /// </summary>
    public static IReadOnlyList<string> GetRequestTags(this CalendarEventFilter filter, IReadOnlyList<CalendarEventTypeDto> types)
    {
        var tags = (types.Count > 0 ? types : FallbackEventTypes)
            .Where(x => Matches(x.Kind, filter))
            .Select(x => x.Tag)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        if (tags.Count > 0) return tags;

        var result = new List<string>();
        result.AddRange(FallbackEventTypes.Where(x => Matches(x.Kind, filter)).Select(x => x.Tag));
        return result;
    }

    /// <summary>
    /// Writes a fixed country and limit, then each tag as a property set to the string "true". For
    /// example, tags ["a"] give {"country":"All","limit":100,"a":"true"}.
    /// </summary>
    public static string BuildEventFilter(IEnumerable<string> tags)
    {
        using var stream = new MemoryStream();
        using var writer = new Utf8JsonWriter(stream);
        writer.WriteStartObject();
        writer.WriteString("country", "All");
        writer.WriteNumber("limit", 100);
        foreach (var tag in tags) writer.WriteString(tag, "true");
        writer.WriteEndObject();
        // The writer buffers output, so the stream is empty until Flush runs.
        writer.Flush();
        return Encoding.UTF8.GetString(stream.ToArray());
    }
    private static bool IsTag(string value) => value?.StartsWith("wshe_", StringComparison.OrdinalIgnoreCase) == true;
    /// <summary>
    /// Null counts as a flag, so such values are never taken as type names.
    /// </summary>
    private static bool IsFlag(string value) => value is null || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("false", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Other means neither earnings nor economic. Any unlisted filter matches every kind.
    /// </summary>
    public static bool Matches(this CalendarEventKind kind, CalendarEventFilter filter)
    {
        return filter switch
        {
            CalendarEventFilter.Earnings => kind == CalendarEventKind.Earnings,
            CalendarEventFilter.Other => kind != CalendarEventKind.Earnings && kind != CalendarEventKind.Economic,
            CalendarEventFilter.Economic => kind == CalendarEventKind.Economic,
            _ => true
        };
    }

    public static bool HasCorporateEvents(this CalendarEventFilter filter) => filter != CalendarEventFilter.Economic;

    /// <summary>
    /// Sources without a settings flag are disabled.
    /// </summary>
    public static bool IsEnabled(CalendarSource source, AppSettingsDto settings)
    {
        return source switch
        {
            CalendarSource.WallStreetHorizon => settings.CalendarWallStreetHorizon,
            CalendarSource.Nasdaq => settings.CalendarNasdaq,
            CalendarSource.ForexFactory => settings.CalendarForexFactory,
            _ => false
        };
    }

    public static bool IsEnabled(EarningsDataSource source, AppSettingsDto settings)
    {
        return source switch
        {
            EarningsDataSource.SecResults => settings.EarningsResultsSec,
            EarningsDataSource.YahooResults => settings.EarningsResultsYahoo,
            EarningsDataSource.NasdaqResults => settings.EarningsResultsNasdaq,
            EarningsDataSource.YahooHistory => settings.EarningsHistoryYahoo,
            _ => false
        };
    }

    /// <summary>
    /// Results follow enum declaration order.
    /// </summary>
    public static IReadOnlyList<EarningsDataSource> GetEnabledEarningsDataSources(AppSettingsDto settings)
    {
        var result = new List<EarningsDataSource>();
        result.AddRange(Enum.GetValues<EarningsDataSource>().Where(x => IsEnabled(x, settings)));
        return result;
    }

    public static string GetEarningsDataSourceName(EarningsDataSource source)
    {
        return source switch
        {
            EarningsDataSource.SecResults => "SEC EDGAR results",
            EarningsDataSource.YahooResults => "Yahoo Finance results",
            EarningsDataSource.NasdaqResults => "Nasdaq results",
            EarningsDataSource.YahooHistory => "Yahoo Finance past earnings",
            _ => source.ToString()
        };
    }

    public static string GetEarningsDataSourceKey(EarningsDataSource source)
    {
        return source switch
        {
            EarningsDataSource.SecResults => "sec",
            EarningsDataSource.YahooResults => "yahoo",
            EarningsDataSource.NasdaqResults => "nasdaq",
            EarningsDataSource.YahooHistory => "yahoo-history",
            _ => source.ToString()
        };
    }

    /// <summary>
    /// The id is "calendar-earnings-" plus the source key, which ParseEarningsWidgetSourceId
    /// reverses.
    /// </summary>
    public static WidgetSourceDto ToWidgetSource(EarningsDataSourceStateDto source)
    {
        return new WidgetSourceDto
        {
            Id = "calendar-earnings-" + GetEarningsDataSourceKey(source.Source),
            Name = source.Name,
            Kind = WidgetSourceKind.Provider
        };
    }

    /// <summary>
    /// The match is exact and case-sensitive. An unknown id gives null.
    /// </summary>
    public static EarningsDataSource? ParseEarningsWidgetSourceId(string id)
    {
        return Enum.GetValues<EarningsDataSource>()
            .Select(x => (EarningsDataSource?)x)
            .FirstOrDefault(x => "calendar-earnings-" + GetEarningsDataSourceKey(x!.Value) == id);
    }

    public static IReadOnlyList<CalendarSource> GetEnabledSources(AppSettingsDto settings)
    {
        var result = new List<CalendarSource>();
        result.AddRange(Enum.GetValues<CalendarSource>().Where(x => IsEnabled(x, settings)));
        return result;
    }

    public static IReadOnlyList<NasdaqCalendar> GetNasdaqCalendars(CalendarEventFilter filter)
    {
        return filter switch
        {
            CalendarEventFilter.Earnings => [NasdaqCalendar.Earnings],
            CalendarEventFilter.Other =>
            [
                NasdaqCalendar.Dividends,
                NasdaqCalendar.Splits
            ],
            CalendarEventFilter.Economic => [NasdaqCalendar.Economic],
            _ =>
            [
                NasdaqCalendar.Earnings,
                NasdaqCalendar.Dividends,
                NasdaqCalendar.Splits,
                NasdaqCalendar.Economic
            ]
        };
    }

    /// <summary>
    /// Splits are requested once, for the first day only. Other calendars are requested per day,
    /// except that weekday-only calendars are skipped on Saturdays and Sundays. An empty day list
    /// returns no requests.
    /// </summary>
    public static IReadOnlyList<(NasdaqCalendar Calendar, DateOnly Day)> GetNasdaqRequests(
        IReadOnlyList<DateOnly> days,
        CalendarEventFilter filter)
    {
        var calendars = GetNasdaqCalendars(filter);
        var result = new List<(NasdaqCalendar, DateOnly)>();
        if (days.Count == 0) return result;
        if (calendars.Contains(NasdaqCalendar.Splits))
            result.Add((NasdaqCalendar.Splits, days[0]));

        foreach (var day in days)
        {
            foreach (var calendar in calendars.Where(x => x != NasdaqCalendar.Splits))
            {
                if (!IsWeekend(day) || !NasdaqConstants.WeekdayOnlyCalendars.Contains(calendar))
                    result.Add((calendar, day));
            }
        }
        return result;
    }

    private static bool IsWeekend(DateOnly day) => day.DayOfWeek is DayOfWeek.Sunday or DayOfWeek.Saturday;
    /// <summary>
    /// Economic requests are sent with the following day's date.
    /// </summary>
    public static DateOnly GetNasdaqRequestDate(NasdaqCalendar calendar, DateOnly day)
    {
        return calendar == NasdaqCalendar.Economic ? day.AddDays(1) : day;
    }

    /// <summary>
    /// For example, "calendar|nasdaq|&lt;request&gt;|yyyy-MM-dd", so the same request on different
    /// days or sources does not collide.
    /// </summary>
    public static string GetCacheKey(CalendarSource source, string request, DateOnly day)
    {
        return string.Join('|', "calendar", GetSourceKey(source), request, day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
    }

    public static string GetSourceKey(CalendarSource source)
    {
        return source switch
        {
            CalendarSource.WallStreetHorizon => "wsh",
            CalendarSource.Nasdaq => "nasdaq",
            CalendarSource.ForexFactory => "forexfactory",
            _ => source.ToString()
        };
    }

    /// <summary>
    /// Only Wall Street Horizon is a provider; the others are integrations. A reason is passed on
    /// only while the source is unavailable.
    /// </summary>
    public static WidgetSourceDto ToWidgetSource(CalendarSourceStateDto source)
    {
        return new WidgetSourceDto
        {
            Id = "calendar-" + GetSourceKey(source.Source),
            Name = source.Name,
            Kind = source.Source == CalendarSource.WallStreetHorizon ? WidgetSourceKind.Provider : WidgetSourceKind.Integration,
            IsAvailable = source.IsAvailable,
            UnavailableReason = source.IsAvailable ? null : source.UnavailableReason
        };
    }

    /// <summary>
    /// The reverse of the id built in ToWidgetSource. An exact match is required, and null is
    /// returned when nothing matches.
    /// </summary>
    public static CalendarSource? ParseWidgetSourceId(string id)
    {
        return Enum.GetValues<CalendarSource>()
            .Select(x => (CalendarSource?)x)
            .FirstOrDefault(x => "calendar-" + GetSourceKey(x!.Value) == id);
    }
    /// <summary>
    /// Returns the 62 days from today-32 back to today-93, so cached days within the last 31 days
    /// are left alone.
    /// </summary>
    public static IReadOnlyList<DateOnly> GetCachePruneDays(DateOnly today)
    {
        var oldestKept = today.AddDays(-31);
        var result = new List<DateOnly>();
        result.AddRange(Enumerable.Range(1, 62).Select(x => oldestKept.AddDays(-x)));
        return result;
    }

    public static string GetSourceName(CalendarSource source)
    {
        return source switch
        {
            CalendarSource.WallStreetHorizon => "IB Wall Street Horizon",
            CalendarSource.Nasdaq => "Nasdaq",
            CalendarSource.ForexFactory => "Forex Factory",
            _ => source.ToString()
        };
    }

    public static string GetImpactName(EconomicImpact impact)
    {
        return impact switch
        {
            EconomicImpact.High => "High impact",
            EconomicImpact.Medium => "Medium impact",
            EconomicImpact.Low => "Low impact",
            EconomicImpact.Holiday => "Bank holiday",
            _ => string.Empty
        };
    }

    /// <summary>
    /// Economic events with a company value from any source except Forex Factory qualify.
    /// </summary>
    public static bool HasEconomicHistory(CalendarEventDto item)
    {
        return item.Kind == CalendarEventKind.Economic && item.Company.Length > 0 && item.Source != CalendarSource.ForexFactory;
    }

    /// <summary>
    /// Empty values are left out, so ("1.2", "", "1.0") gives "Act. 1.2 · Prev. 1.0".
    /// </summary>
    public static string FormatEconomicDetail(string actual, string consensus, string previous)
    {
        return string.Join(" · ", new[] { ("Act.", actual), ("Cons.", consensus), ("Prev.", previous) }
            .Where(x => x.Item2.Length > 0)
            .Select(x => x.Item1 + " " + x.Item2));
    }
}
