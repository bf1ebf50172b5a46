using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure helpers for the price moves around economic releases
/// and the data they are calculated from.
/// </summary>
public static class CalendarStatsHelpers
{
    /// <summary>
    /// Get the reference ticker, falling back to a default chosen by the broker capabilities.
    /// </summary>
    public static string GetReferenceTicker(
        string configured,
        BrokerCapabilities capabilities)
    {
        if (!string.IsNullOrWhiteSpace(configured))
        {
            return configured
                .Trim()
                .ToUpperInvariant();
        }

        // A blank or whitespace-only configured ticker falls back to the default.
        return capabilities.HasFlag(BrokerCapabilities.UsEquities)
            ? "SPY"
            : "US500";
    }

    /// <summary>
    /// Get a stable cache key for a release price move.
    /// </summary>
    public static string GetKey(
        string symbol,
        EconomicReleaseDto release)
    {
        // Symbol casing and whitespace are normalized so equivalent inputs share a key. A release
        // without a time ends in an empty segment.
        return string.Join(
            '|',
            symbol.Trim().ToUpperInvariant(),
            release.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
            EconomicReleaseTimeHelpers.GetReleaseTime(release)
                ?.ToUnixTimeSeconds()
                .ToString(CultureInfo.InvariantCulture)
            ?? string.Empty);
    }

    /// <summary>
    /// Get the daily bars range from 10 days before the release date to the end of that date.
    /// </summary>
    public static (DateTimeOffset From, DateTimeOffset To) GetDailySpan(
        DateOnly date,
        System.TimeZoneInfo zone)
    {
        // The end is the start of the next day, so the range covers the whole release date, and
        // the ten-day start leaves room for a prior close across weekends.
        return (
            CalendarHelpers.GetDayStart(date.AddDays(-10), zone),
            CalendarHelpers.GetDayStart(date.AddDays(1), zone));
    }

    /// <summary>
    /// Build a daily bars request for one release date.
    /// </summary>
    public static GetBarsBetweenRequest GetDailyRequest(
        ContractDto contract,
        DateOnly date,
        System.TimeZoneInfo zone)
    {
        var span = GetDailySpan(date, zone);

        return new GetBarsBetweenRequest
        {
            Contract = contract,
            Timeframe = ChartTimeframe.OneDay,
            UseRegularTradingHours = true,
            From = span.From,
            To = span.To
        };
    }

    /// <summary>
    /// Build a one-minute bars request around one release moment.
    /// </summary>
    public static GetBarsBetweenRequest GetIntradayRequest(
        ContractDto contract,
        DateTimeOffset moment)
    {
        var span = GetIntradaySpan(moment);

        return new GetBarsBetweenRequest
        {
            Contract = contract,
            Timeframe = ChartTimeframe.OneMinute,
            UseRegularTradingHours = false,
            From = span.From,
            To = span.To
        };
    }

    /// <summary>
    /// Get the one-minute bars range for one release moment.
    /// </summary>
    public static (DateTimeOffset From, DateTimeOffset To) GetIntradaySpan(
        DateTimeOffset moment)
    {
        return (
            moment - CalendarStatsConstants.Lead,
            moment + CalendarStatsConstants.LongWindow);
    }

    /// <summary>
    /// Get the date a bar belongs to.
    /// Daily bars close late on the closing day, while older database bars are
    /// stored at midnight. Shifting UTC by twelve hours handles both formats.
    /// </summary>
    public static DateOnly GetBarDay(BarDto bar)
    {
        // Adding twelve hours lets a bar stamped at midnight UTC and a bar stamped at the late-day
        // close both land on the same calendar date. For example, 2024-03-07T21:00Z becomes 03-08
        // 09:00, which is wrong only if closes are stamped after 12:00 UTC. Midnight 03-07 becomes
        // 03-07 12:00.
        return DateOnly.FromDateTime(bar.Time.UtcDateTime.AddHours(12));
    }

    /// <summary>
    /// Get the close-to-close changes for the release day and the preceding day.
    /// </summary>
    public static (double? PriorDay, double? Day) GetDayChanges(
        IReadOnlyList<BarDto> bars,
        DateOnly date,
        DateOnly today)
    {
        // Releases after the next weekday are still in the future, so there are no day changes to
        // report yet. Only Saturday and Sunday are skipped, so a holiday in between also returns
        // nulls. A release today or tomorrow never enters the loop.
        for (var current = today.AddDays(1); current < date; current = current.AddDays(1))
        {
            var dow = current.DayOfWeek;
            if (dow == System.DayOfWeek.Saturday || dow == System.DayOfWeek.Sunday)
                continue;

            return (null, null);
        }

        var days = bars
            .Where(x => GetBarDay(x) <= date && x.Close > 0)
            .OrderBy(x => x.Time)
            .ToList();

        var includesRelease =
            days.Count > 0 &&
            GetBarDay(days[^1]) == date;

        var last = days.Count - 1;
        // When the last bar is the release day itself, the prior-day change ends one bar earlier.
        // Otherwise the last bar is taken as the day before the release.
        var idx = includesRelease
            ? last - 1
            : last;

        // The prior-day change needs two bars ending at idx. With fewer, or with no bars at all
        // (idx is -1), it stays null.
        var priorDay = idx < 1
            ? null
            : (double?)GetChangePercent(days[idx - 1].Close, days[idx].Close);

        // The release-day change only exists once a bar for the release date is present, and it
        // needs one earlier bar to compare with.
        var day = !includesRelease || last < 1
            ? null
            : (double?)GetChangePercent(days[last - 1].Close, days[last].Close);

        return (priorDay, day);
    }

    /// <summary>
    /// Get the most recent complete one-minute bar close before the release time.
    /// </summary>
    public static double? GetReferencePrice(
        IReadOnlyList<BarDto> bars,
        DateTimeOffset moment)
    {
        // The search is limited to the lead window, so a stale close from long before the release
        // cannot serve as the reference. Bars with a zero close count as missing.
        var previous = bars.LastOrDefault(x =>
            x.Time < moment &&
            x.Time >= moment - CalendarStatsConstants.Lead &&
            x.Close > 0);

        if (previous is not null)
            return previous.Close;

        var frame = ChartTimeframeHelpers.GetBarLength(ChartTimeframe.OneMinute);

        // Falls back to the open of the bar that starts in the first minute of the release. Any
        // later bar is ignored, so the result stays close to the pre-release price.
        return bars.FirstOrDefault(x =>
                x.Time >= moment &&
                x.Time < moment + frame &&
                x.Open > 0)
            ?.Open;
    }

    /// <summary>
    /// Get the move from the reference price and the range of a fixed live window.
    /// </summary>
    public static (double Change, double Range)? GetWindowMove(
        IReadOnlyList<BarDto> bars,
        DateTimeOffset moment,
        TimeSpan window,
        double? reference,
        DateTimeOffset now)
    {
        // A window that has not fully elapsed returns null rather than a partial move. A missing
        // or non-positive reference would make the percentages divide by zero or change sign.
        if (reference is null or <= 0 || now < moment + window)
            return null;

        var values = bars
            .Where(x => x.Time >= moment && x.Time < moment + window)
            .ToList();

        if (values.Count == 0)
            return null;

        var high = values.Max(x => x.High);
        var low = values.Min(x => x.Low);
        var value = reference.Value;

        // The change uses the close of the last bar in the window. The range is high minus low
        // relative to the reference. For a reference of 100 with a high of 101 and a low of 99.5,
        // the range is 1.5%.
        return (
            GetChangePercent(value, values[^1].Close),
            (high - low) / value * 100);
    }

    /// <summary>
    /// Build the complete stats response.
    /// </summary>
    public static CalendarEventStatsDto Build(
        string symbol,
        DateOnly date,
        DateTimeOffset? moment,
        IReadOnlyList<BarDto> dailyBars,
        IReadOnlyList<BarDto> minuteBars,
        DateTimeOffset now,
        System.TimeZoneInfo zone)
    {
        // The trade day from now is used so that releases beyond the next weekday get no day
        // changes.
        var days = GetDayChanges(
            dailyBars,
            date,
            TradeJournalHelpers.GetTradeDay(now, zone));

        var result = new CalendarEventStatsDto
        {
            Symbol = symbol,
            PriorDayChangePercent = days.PriorDay,
            DayChangePercent = days.Day,
            Moment = moment,
            IsFinal = now >= GetFinalAt(date, moment, zone)
        };

        // Without a release time only the daily changes are filled, and every intraday field is
        // left at its default.
        if (moment is not { } releaseMoment)
            return result;

        var reference = GetReferencePrice(minuteBars, releaseMoment);
        var change15 = GetWindowMove(
            minuteBars,
            releaseMoment,
            CalendarStatsConstants.ShortWindow,
            reference,
            now);
        var change30 = GetWindowMove(
            minuteBars,
            releaseMoment,
            CalendarStatsConstants.LongWindow,
            reference,
            now);
        var span = GetIntradaySpan(releaseMoment);

        result.ReferencePrice = reference;
        result.Change15Percent = change15?.Change;
        result.Range15Percent = change15?.Range;
        result.Change30Percent = change30?.Change;
        result.Range30Percent = change30?.Range;
        // The path covers the same lead-to-long-window span that GetIntradaySpan requests.
        result.Path = [.. minuteBars.Where(x => x.Time >= span.From && x.Time < span.To)];

        return result;
    }

    /// <summary>
    /// Get when the stats become final: the later of the day's final time
    /// and the end of the long window after the release.
    /// </summary>
    public static DateTimeOffset GetFinalAt(
        DateOnly date,
        DateTimeOffset? moment,
        System.TimeZoneInfo zone)
    {
        var byDay = AtZoneTime(date, CalendarStatsConstants.DayFinalAt, zone);
        // With no moment, MinValue makes the day's final time win.
        var byMove = moment is { } x
            ? x + CalendarStatsConstants.LongWindow
            : DateTimeOffset.MinValue;

        return byMove > byDay
            ? byMove
            : byDay;
    }

    /// <summary>
    /// Get a close-to-close change as a percentage of the older close.
    /// </summary>
    public static double GetChangePercent(double from, double to)
    {
        // from must not be zero. Callers filter out closes and references that are zero or below.
        // For example, 100 to 102 gives +2.
        return (to - from) / from * 100;
    }

    /// <summary>
    /// Format a signed close-to-close change.
    /// </summary>
    public static string FormatChange(this double? percent)
    {
        if (percent is not { } value)
            return "—";

        // Values that round to 0.00 print without a sign, so -0.001 never shows as "−0.00%". This
        // uses the same rounding as GetSign.
        if (System.Math.Round(value, 2) == 0)
            return "0.00%";

        // The minus sign is U+2212, not a hyphen, and the magnitude is printed separately after
        // it.
        var sign = value > 0
            ? "+"
            : "−";

        return $"{sign}{System.Math.Abs(value).ToString("0.00", CultureInfo.InvariantCulture)}%";
    }

    /// <summary>
    /// Format an absolute high-to-low range.
    /// </summary>
    public static string FormatRange(double? percent)
    {
        return percent is not { } value
            ? "—"
            : $"{value.ToString("0.00", CultureInfo.InvariantCulture)}%";
    }

    /// <summary>
    /// Get the sign of a move rounded to two decimals: 1 up, -1 down, 0 flat or missing.
    /// </summary>
    public static int GetSign(this double? percent)
    {
        return percent is not { } value || System.Math.Round(value, 2) == 0
            ? 0
            : value > 0
                ? 1
                : -1;
    }

    /// <summary>
    /// Get mean stats by move direction and total used-release count.
    /// </summary>
    public static CalendarStatsAveragesDto GetAverages(
        IEnumerable<CalendarEventStatsDto> stats)
    {
        var values = stats.ToList();

        return new CalendarStatsAveragesDto
        {
            ReleaseCount = values.Count(x =>
                GetFinishedDayChange(x, x.PriorDayChangePercent) is not null ||
                GetFinishedDayChange(x, x.DayChangePercent) is not null ||
                x.Change15Percent is not null ||
                x.Range15Percent is not null ||
                x.Change30Percent is not null ||
                x.Range30Percent is not null),
            Up = GetSideAverages(values, 1),
            Down = GetSideAverages(values, -1)
        };
    }

    /// <summary>
    /// Get all mean stats for one directional side.
    /// </summary>
    public static PriceMoveSideAveragesDto GetSideAverages(
        IReadOnlyCollection<CalendarEventStatsDto> stats,
        int sign)
    {
        return new PriceMoveSideAveragesDto
        {
            PriorDay = GetChangeAverage(
                stats.Select(x => GetFinishedDayChange(x, x.PriorDayChangePercent)),
                sign),
            Day = GetChangeAverage(
                stats.Select(x => GetFinishedDayChange(x, x.DayChangePercent)),
                sign),
            Change15 = GetChangeAverage(stats.Select(x => x.Change15Percent), sign),
            Range15 = GetRangeAverage(
                stats.Select(x => (x.Change15Percent, x.Range15Percent)),
                sign),
            Change30 = GetChangeAverage(stats.Select(x => x.Change30Percent), sign),
            Range30 = GetRangeAverage(
                stats.Select(x => (x.Change30Percent, x.Range30Percent)),
                sign)
        };
    }

    /// <summary>
    /// Get the mean of matching change percentages.
    /// </summary>
    public static PriceMoveAverageDto GetChangeAverage(
        IEnumerable<double?> changes,
        int sign)
    {
        // Of counts every present value, including flat ones. Count counts only those with the
        // requested sign, so up plus down can be less than Of.
        var values = changes.OfType<double>().ToList();

        return GetMean(
            values.Where(x => GetSign(x) == sign),
            values.Count);
    }

    /// <summary>
    /// Get the mean high-low range of values whose own change has the requested sign.
    /// </summary>
    public static PriceMoveAverageDto GetRangeAverage(
        IEnumerable<(double? Change, double? Range)> moves,
        int sign)
    {
        // Only pairs with both a change and a range take part. The change's sign picks the side,
        // and the range supplies the value.
        var values = moves
            .Where(x => x.Change is not null && x.Range is not null)
            .ToList();

        return GetMean(
            values.Where(x => GetSign(x.Change) == sign).Select(x => x.Range!.Value),
            values.Count);
    }

    /// <summary>
    /// Format the count note for a change average.
    /// </summary>
    public static string? FormatChangeAverageNote(
        PriceMoveAverageDto average,
        bool isUp)
    {
        // Of is zero when no release had a value, so the note is suppressed rather than showing "0
        // of 0 releases".
        return average.Of == 0
            ? null
            : $"{average.Count} of {FormatAverageCount(average.Of)} {(isUp ? "up" : "down")}";
    }

    /// <summary>
    /// Format the scope note for a range average.
    /// </summary>
    public static string? FormatRangeAverageNote(
        PriceMoveAverageDto average,
        string window,
        bool isUp)
    {
        if (average.Of == 0)
            return null;

        var direction = isUp
            ? "whose " + window + " change was up"
            : "whose " + window + " change was down";

        // This separates a side that had data but no matching releases from one with no data at
        // all, which returns null above.
        return average.Count == 0
            ? "No release " + direction
            : "Mean range of the " + FormatAverageCount(average.Count) + " " + direction;
    }

    /// <summary>
    /// Format change mean as signed percentage and range mean as absolute percentage.
    /// </summary>
    public static string FormatAverage(
        PriceMoveAverageDto average,
        bool isChange)
    {
        return isChange
            ? FormatChange(average.Mean)
            : FormatRange(average.Mean);
    }

    /// <summary>
    /// Format a release count with consistent pluralization.
    /// </summary>
    public static string FormatAverageCount(int releases)
    {
        return releases + " release" + (releases == 1 ? string.Empty : "s");
    }

    /// <summary>
    /// Day changes are withheld until the stats are final, so a release day still in progress does
    /// not skew the averages.
    /// </summary>
    private static double? GetFinishedDayChange(
        CalendarEventStatsDto stats,
        double? value)
    {
        return stats.IsFinal ? value : null;
    }

    private static PriceMoveAverageDto GetMean(
        IEnumerable<double> numbers,
        int of)
    {
        var values = numbers.ToList();

        return new PriceMoveAverageDto
        {
            Count = values.Count,
            Of = of,
            Mean = values.Count == 0 ? null : values.Average()
        };
    }

    private static DateTimeOffset AtZoneTime(
        DateOnly day,
        TimeOnly time,
        System.TimeZoneInfo zone)
    {
        // The date and time are read as wall time in the given zone. GetUtcOffset applies the
        // daylight-saving offset of that zone on that date.
        var local = day.ToDateTime(time);
        var offset = zone.GetUtcOffset(local);

        return new DateTimeOffset(local, offset).ToUniversalTime();
    }
}
