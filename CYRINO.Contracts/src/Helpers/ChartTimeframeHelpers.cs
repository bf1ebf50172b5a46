/*
 * Maps each chart timeframe to the values a chart needs around it: how much history to request,
 * the fixed span that history approximates, one bar's length and end, a cache lifetime and a short
 * label. Five of the methods switch over the same sixteen values and throw
 * ArgumentOutOfRangeException for anything else, so a new timeframe needs an arm in each of them.
 * IsIntraday instead falls through to its intraday case, and GetCacheTtl inherits that. GetBarEnd
 * builds on GetBarLength, and GetCacheTtl builds on IsIntraday.
 */
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class ChartTimeframeHelpers
{
    /// <summary>
    /// Lists the sixteen timeframes from shortest to longest bar, in the same order as the lengths
    /// GetBarLength returns (5 seconds up to 31 days), so a timeframe's position in this list also
    /// ranks its bar length.
    /// </summary>
    public static IReadOnlyList<ChartTimeframe> All { get; } =
    [
        ChartTimeframe.FiveSeconds,
        ChartTimeframe.FifteenSeconds,
        ChartTimeframe.ThirtySeconds,
        ChartTimeframe.OneMinute,
        ChartTimeframe.TwoMinutes,
        ChartTimeframe.ThreeMinutes,
        ChartTimeframe.FiveMinutes,
        ChartTimeframe.TenMinutes,
        ChartTimeframe.FifteenMinutes,
        ChartTimeframe.ThirtyMinutes,
        ChartTimeframe.OneHour,
        ChartTimeframe.TwoHours,
        ChartTimeframe.FourHours,
        ChartTimeframe.OneDay,
        ChartTimeframe.OneWeek,
        ChartTimeframe.OneMonth
    ];

    /// <summary>
    /// Returns the history span to load for a timeframe, in the calendar unit that suits it:
    /// seconds below one minute, days for minute bars, months for hour bars and years from daily
    /// bars up. At one-minute bars, for example, one day covers 1,440 bars; TenMinutes and
    /// FifteenMinutes both map to 10 days.
    /// </summary>
    public static HistoryDurationDto GetDuration(this ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.FiveSeconds => HistoryDurationDto.Seconds(3_600),
            ChartTimeframe.FifteenSeconds => HistoryDurationDto.Seconds(14_400),
            ChartTimeframe.ThirtySeconds => HistoryDurationDto.Seconds(28_800),
            ChartTimeframe.OneMinute => HistoryDurationDto.Days(1),
            ChartTimeframe.TwoMinutes => HistoryDurationDto.Days(2),
            ChartTimeframe.ThreeMinutes => HistoryDurationDto.Days(3),
            ChartTimeframe.FiveMinutes => HistoryDurationDto.Days(5),
            ChartTimeframe.TenMinutes => HistoryDurationDto.Days(10),
            ChartTimeframe.FifteenMinutes => HistoryDurationDto.Days(10),
            ChartTimeframe.ThirtyMinutes => HistoryDurationDto.Days(20),
            ChartTimeframe.OneHour => HistoryDurationDto.Months(1),
            ChartTimeframe.TwoHours => HistoryDurationDto.Months(3),
            ChartTimeframe.FourHours => HistoryDurationDto.Months(6),
            ChartTimeframe.OneDay => HistoryDurationDto.Years(1),
            ChartTimeframe.OneWeek => HistoryDurationDto.Years(5),
            ChartTimeframe.OneMonth => HistoryDurationDto.Years(10),
            _ => throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, null)
        };

    /// <summary>
    /// Gives the spans of GetDuration as a fixed TimeSpan, turning calendar units into whole days:
    /// one month becomes 31 days and one year 365, so OneHour gives 31 days and OneWeek 1,825. It
    /// is not an extension method, and keeping it in step with GetDuration means editing both
    /// tables.
    /// </summary>
    public static TimeSpan GetDurationSpan(ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.FiveSeconds => TimeSpan.FromHours(1),
            ChartTimeframe.FifteenSeconds => TimeSpan.FromHours(4),
            ChartTimeframe.ThirtySeconds => TimeSpan.FromHours(8),
            ChartTimeframe.OneMinute => TimeSpan.FromDays(1),
            ChartTimeframe.TwoMinutes => TimeSpan.FromDays(2),
            ChartTimeframe.ThreeMinutes => TimeSpan.FromDays(3),
            ChartTimeframe.FiveMinutes => TimeSpan.FromDays(5),
            ChartTimeframe.TenMinutes => TimeSpan.FromDays(10),
            ChartTimeframe.FifteenMinutes => TimeSpan.FromDays(10),
            ChartTimeframe.ThirtyMinutes => TimeSpan.FromDays(20),
            ChartTimeframe.OneHour => TimeSpan.FromDays(31),
            ChartTimeframe.TwoHours => TimeSpan.FromDays(93),
            ChartTimeframe.FourHours => TimeSpan.FromDays(185),
            ChartTimeframe.OneDay => TimeSpan.FromDays(365),
            ChartTimeframe.OneWeek => TimeSpan.FromDays(1825),
            ChartTimeframe.OneMonth => TimeSpan.FromDays(3650),
            _ => throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, null)
        };

    /// <summary>The span of history the chart loads per page.</summary>
    public static HistoryDurationDto GetPageDuration(this ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.FiveSeconds => HistoryDurationDto.Seconds(3_600),
            ChartTimeframe.FifteenSeconds => HistoryDurationDto.Seconds(14_400),
            ChartTimeframe.ThirtySeconds => HistoryDurationDto.Seconds(28_800),
            ChartTimeframe.OneMinute => HistoryDurationDto.Weeks(1),
            ChartTimeframe.TwoMinutes => HistoryDurationDto.Weeks(2),
            ChartTimeframe.ThreeMinutes => HistoryDurationDto.Weeks(3),
            ChartTimeframe.FiveMinutes => HistoryDurationDto.Months(1),
            ChartTimeframe.TenMinutes => HistoryDurationDto.Months(1),
            ChartTimeframe.FifteenMinutes => HistoryDurationDto.Months(2),
            ChartTimeframe.ThirtyMinutes => HistoryDurationDto.Months(3),
            ChartTimeframe.OneHour => HistoryDurationDto.Months(6),
            ChartTimeframe.TwoHours => HistoryDurationDto.Years(1),
            ChartTimeframe.FourHours => HistoryDurationDto.Years(2),
            ChartTimeframe.OneDay => HistoryDurationDto.Years(2),
            ChartTimeframe.OneWeek => HistoryDurationDto.Years(10),
            ChartTimeframe.OneMonth => HistoryDurationDto.Years(20),
            _ => throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, null)
        };

    /// <summary>
    /// Returns one bar's fixed length; OneMonth is taken as 31 days here, but GetBarEnd does not
    /// use this value for monthly bars because calendar months differ in length.
    /// </summary>
    public static TimeSpan GetBarLength(this ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.FiveSeconds => TimeSpan.FromSeconds(5),
            ChartTimeframe.FifteenSeconds => TimeSpan.FromSeconds(15),
            ChartTimeframe.ThirtySeconds => TimeSpan.FromSeconds(30),
            ChartTimeframe.OneMinute => TimeSpan.FromMinutes(1),
            ChartTimeframe.TwoMinutes => TimeSpan.FromMinutes(2),
            ChartTimeframe.ThreeMinutes => TimeSpan.FromMinutes(3),
            ChartTimeframe.FiveMinutes => TimeSpan.FromMinutes(5),
            ChartTimeframe.TenMinutes => TimeSpan.FromMinutes(10),
            ChartTimeframe.FifteenMinutes => TimeSpan.FromMinutes(15),
            ChartTimeframe.ThirtyMinutes => TimeSpan.FromMinutes(30),
            ChartTimeframe.OneHour => TimeSpan.FromHours(1),
            ChartTimeframe.TwoHours => TimeSpan.FromHours(2),
            ChartTimeframe.FourHours => TimeSpan.FromHours(4),
            ChartTimeframe.OneDay => TimeSpan.FromDays(1),
            ChartTimeframe.OneWeek => TimeSpan.FromDays(7),
            ChartTimeframe.OneMonth => TimeSpan.FromDays(31),
            _ => throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, null)
        };

    /// <summary>
    /// Returns the instant a bar ends, given its start time. Monthly bars end at midnight, offset
    /// zero, on the first of the next calendar month, built from time's own year and month fields:
    /// a bar starting 10 February ends 1 March. Every other timeframe adds GetBarLength, so a
    /// one-hour bar starting 09:00 ends at 10:00.
    /// </summary>
    public static DateTimeOffset GetBarEnd(ChartTimeframe timeframe, DateTimeOffset time) =>
        timeframe == ChartTimeframe.OneMonth
            ? new DateTimeOffset(time.Year, time.Month, 1, 0, 0, 0, TimeSpan.Zero).AddMonths(1)
            : time + GetBarLength(timeframe);

    /// <summary>
    /// Counts only the daily, weekly and monthly timeframes as not intraday; any other value,
    /// including one outside the enum's named members, returns true rather than throwing.
    /// </summary>
    public static bool IsIntraday(this ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.OneDay or ChartTimeframe.OneWeek or ChartTimeframe.OneMonth => false,
            _ => true
        };

    /// <summary>The sub-minute timeframes.</summary>
    public static bool IsSubMinute(this ChartTimeframe timeframe) =>
        timeframe is ChartTimeframe.FiveSeconds or ChartTimeframe.FifteenSeconds or ChartTimeframe.ThirtySeconds;

    /// <summary>
    /// Returns 1 minute for intraday timeframes and 30 minutes for daily, weekly and monthly ones;
    /// an unnamed enum value gets 1 minute through IsIntraday's default.
    /// </summary>
    public static TimeSpan GetCacheTtl(ChartTimeframe timeframe) =>
        IsIntraday(timeframe) ? TimeSpan.FromMinutes(1) : TimeSpan.FromMinutes(30);

    /// <summary>
    /// Returns the short label for a timeframe; lowercase m marks minutes and uppercase M a month,
    /// so "1m" and "1M" differ only in case and a case-insensitive comparison would confuse them.
    /// </summary>
    public static string GetDisplayName(this ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.FiveSeconds => "5s",
            ChartTimeframe.FifteenSeconds => "15s",
            ChartTimeframe.ThirtySeconds => "30s",
            ChartTimeframe.OneMinute => "1m",
            ChartTimeframe.TwoMinutes => "2m",
            ChartTimeframe.ThreeMinutes => "3m",
            ChartTimeframe.FiveMinutes => "5m",
            ChartTimeframe.TenMinutes => "10m",
            ChartTimeframe.FifteenMinutes => "15m",
            ChartTimeframe.ThirtyMinutes => "30m",
            ChartTimeframe.OneHour => "1h",
            ChartTimeframe.TwoHours => "2h",
            ChartTimeframe.FourHours => "4h",
            ChartTimeframe.OneDay => "1D",
            ChartTimeframe.OneWeek => "1W",
            ChartTimeframe.OneMonth => "1M",
            _ => throw new ArgumentOutOfRangeException(nameof(timeframe), timeframe, null)
        };
}
