using System.Globalization;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Release times from Nasdaq's calendar carry no date or timezone of their own, so they are resolved against the
/// day you were looking at using the US Eastern offset in effect that day (from when the data was fetched), then
/// shown in the time display; a time that fell on a clock-change day is fetched again once past it.
/// </summary>
public static class EconomicReleaseTimeHelpers
{
    /// <summary>
    /// Falls back to UTC when the zone is not installed, so times then resolve with a zero offset.
    /// </summary>
    private static readonly TimeZoneInfo Eastern = TimeZoneInfo.TryFindSystemTimeZoneById("America/New_York", out var zone)
        ? zone
        : TimeZoneInfo.Utc;

    public static TimeOnly? ParseTime(string timeText)
    {
        // Accepts 24-hour times with or without a leading zero; text like "All Day" parses to
        // null.
        return TimeOnly.TryParseExact(timeText.Trim(), new[] { "HH:mm", "H:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
            ? time
            : null;
    }

    /// <summary>
    /// The US Eastern offset for a calendar day: from when that day was fetched, or — with no fetch time —
    /// at noon, away from the 2am clock change at either end.
    /// </summary>
    public static TimeSpan GetNasdaqOffset(DateOnly date, DateTimeOffset? fetchedAt)
    {
        // Noon is used because it is never inside the 2am change hour, so the day's own offset is
        // returned.
        return fetchedAt is { } at
            ? Eastern.GetUtcOffset(at)
            : Eastern.GetUtcOffset(date.ToDateTime(new TimeOnly(12, 0)));
    }

    /// <summary>
    /// Whether the US Eastern offset changed within the stale-copy window before this moment — when a
    /// snapshot taken then can carry a stale offset and be redone.
    /// </summary>
    public static bool IsNearClockChange(DateTimeOffset time)
    {
        // Compares the offset now with the offset one window earlier; any difference means a
        // change fell inside that window.
        return Eastern.GetUtcOffset(time) != Eastern.GetUtcOffset(time - NasdaqConstants.EconomicStaleCopyWindow);
    }

    /// <summary>
    /// A timed calendar row fetched near a US clock change may carry a stale offset, so its time is shown
    /// marked as uncertain ("~09:30").
    /// </summary>
    public static bool IsUncertain(EconomicReleaseDto release)
    {
        return ParseTime(release.TimeText) is not null
            && release.FetchedAt is { } fetchedAt
            && IsNearClockChange(fetchedAt);
    }

    /// <summary>
    /// The release as an absolute instant, resolved with the US Eastern offset from when the data was
    /// fetched. Null for a non-time.
    /// </summary>
    public static DateTimeOffset? GetReleaseTime(DateOnly date, string timeText, DateTimeOffset? fetchedAt)
    {
        if (ParseTime(timeText) is not { } time)
        {
            return null;
        }

        // The naive date and time take the Eastern offset, then become UTC: 08:30 under a
        // minus-four offset gives 12:30 UTC.
        return new DateTimeOffset(date.ToDateTime(time), GetNasdaqOffset(date, fetchedAt)).ToUniversalTime();
    }

    /// <summary>
    /// Where a release actually lands in the display timezone — its own resolved instant, not its nominal
    /// date and clock string. When the feed's time is not a time of day ("All Day", "Tentative"), the
    /// date and text stay exactly as the feed sent them.
    /// </summary>
    public static (DateOnly Date, string TimeText) GetShownTime(EconomicReleaseDto release, TimeZoneInfo zone)
    {
        if (GetReleaseTime(release) is not { } releaseTime)
        {
            return (release.Date, release.TimeText);
        }

        // The date is taken after conversion, so a late US release can move to the next day in a
        // zone further east.
        var shown = TimeZoneInfo.ConvertTime(releaseTime, zone);
        var text = shown.ToString("HH:mm", CultureInfo.InvariantCulture);

        // "~" marks a release fetched near a clock change, whose offset may be stale.
        return (DateOnly.FromDateTime(shown.DateTime), IsUncertain(release) ? $"~{text}" : text);
    }

    /// <summary>The release's own instant, from its date, time text and fetch time.</summary>
    public static DateTimeOffset? GetReleaseTime(this EconomicReleaseDto release)
    {
        return GetReleaseTime(release.Date, release.TimeText, release.FetchedAt);
    }

    /// <summary>
    /// A release's own clock moment on its resolved calendar date — where the charts anchor the value
    /// line. Releases without an intraday time resolve to the all-day anchor in US Eastern time,
    /// flagged as date-only so the chart draws them as a per-day marker instead.
    /// </summary>
    public static (DateTimeOffset Moment, bool DateOnly) GetChartMoment(EconomicReleaseDto release)
    {
        if (GetReleaseTime(release) is { } releaseTime)
        {
            return (releaseTime, false);
        }

        // Date-only rows are pinned to a fixed time of day, with the offset taken for that moment
        // so a clock-change day still resolves.
        var naive = release.Date.ToDateTime(TimeOnly.FromTimeSpan(EconomicChartConstants.AllDayAnchor));

        return (new DateTimeOffset(naive, Eastern.GetUtcOffset(naive)).ToUniversalTime(), true);
    }
}
