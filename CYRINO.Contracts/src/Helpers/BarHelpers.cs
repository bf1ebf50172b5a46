using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Helpers for merging live updates into chart bars.
/// </summary>
public static class BarHelpers
{
    /// <summary>
    /// Merges a live update into a list of bars.
    /// Updates within the last bar extend it, later updates append new bars.
    /// </summary>
    /// <param name="bars">The current bar list, oldest first.</param>
    /// <param name="update">The update bar to merge.</param>
    /// <param name="timeframe">The chart timeframe.</param>
    /// <param name="keepClose">
    /// True, to keep the close of the extended bar instead of taking the close of the update.
    /// </param>
    /// <param name="sessions">
    /// The trading sessions of the instrument.
    /// If set, intraday bars are cut at the session boundaries,
    /// so that an update in the gap between two sessions appends a new bar.
    /// </param>
    public static IReadOnlyList<BarDto> Merge(IReadOnlyList<BarDto> bars, BarDto update,
        ChartTimeframe timeframe, bool keepClose = false, TradingScheduleDto sessions = null)
    {
        // An empty list takes the update as its first bar, with the update's own time; no grid
        // alignment is applied.
        if (bars.Count == 0) return [update];

        bool intraday = timeframe.IsIntraday();
        var last = bars[^1];

        // If the instrument has trading sessions, intraday bars are cut at their boundaries.
        // Otherwise the gap between two sessions would stretch the last bar over it.
        if (intraday && sessions != null)
        {
            // The bar start is computed from the session grid, so the update is matched to a bar
            // by exact start time instead of by range.
            var start = GetBarStart(update.Time, timeframe.GetBarLength(), sessions);
            return MergeOnSessions(bars, update, start, keepClose);
        }

        // Updates older than the last bar never append; they either extend the second last bar or
        // are dropped.
        if (update.Time < last.Time)
        {
            // An update older than the last bar may still belong to the second last bar.
            if (!intraday || bars.Count < 2
                || update.Time < bars[^2].Time || update.Time >= bars[^2].Time + timeframe.GetBarLength())
                return bars;
            var updated = new List<BarDto>(bars);
            updated[^2] = Extend(bars[^2], update, keepClose);
            return updated;
        }

        // Non-intraday timeframes always extend the last bar, whatever the distance in time,
        // because their bar length is not used as a grid here.
        bool merge = !intraday || update.Time < last.Time + timeframe.GetBarLength();

        var result = new List<BarDto>(bars.Count + 1);
        // All bars but the last are kept unchanged; the last is replaced or kept below, so the
        // input list is never modified.
        result.AddRange(bars.Take(bars.Count - 1));

        if (merge)
        {
            result.Add(Extend(last, update, keepClose));
            return result;
        }

        result.Add(last);
        result.Add(new BarDto
        {
            // Start new bars on the timeframe grid of the last bar.
            Time = GetGridTime(last.Time, update.Time, timeframe.GetBarLength()),
            Open = update.Open,
            High = update.High,
            Low = update.Low,
            Close = update.Close,
            Volume = update.Volume
        });
        return result;
    }

    /// <summary>
    /// Merges a last price into a bar list.
    /// The price updates the last bar, if it is still the current bar,
    /// or appends a new bar otherwise.
    /// </summary>
    /// <param name="bars">The current bar list, oldest first.</param>
    /// <param name="price">The last price.</param>
    /// <param name="time">The timestamp of the last price.</param>
    /// <param name="timeframe">The chart timeframe.</param>
    /// <param name="sessions">The trading sessions of the instrument.</param>
    public static IReadOnlyList<BarDto> MergePrice(IReadOnlyList<BarDto> bars, double price, DateTimeOffset time,
        ChartTimeframe timeframe, TradingScheduleDto sessions = null)
    {
        // With no bars there is nothing to extend and no grid to align a new bar to, so the price
        // is dropped.
        if (bars.Count == 0) return bars;
        var last = bars[^1];
        // A price older than the last bar is dropped rather than merged into an earlier bar,
        // unlike in Merge.
        if (time < last.Time) return bars;

        bool intraday = timeframe.IsIntraday();
        var length = timeframe.GetBarLength();

        DateTimeOffset? start = intraday && sessions != null ? GetBarStart(time, length, sessions) : null;
        // A session-aligned start before the last bar means the price belongs to an earlier bar,
        // which is left as is.
        if (start.HasValue && start.Value < last.Time) return bars;

        // Whether the price still belongs to the last bar.
        bool sameBar = start.HasValue ? start.Value == last.Time : !intraday || time < last.Time + length;

        // Ignore no-op updates, so that idle instruments don't keep pushing charts.
        if (sameBar && last.Close == price && last.High >= price && last.Low <= price) return bars;

        var result = new List<BarDto>(bars.Count + 1);
        result.AddRange(bars.Take(bars.Count - 1));

        if (sameBar)
        {
            result.Add(new BarDto
            {
                Time = last.Time,
                Open = last.Open,
                High = Math.Max(last.High, price),
                Low = Math.Min(last.Low, price),
                Close = price,
                Volume = last.Volume
            });
            return result;
        }

        result.Add(last);
        // A bar opened by a price has no volume, because a last price carries none.
        result.Add(new BarDto
        {
            Time = start ?? GetGridTime(last.Time, time, length),
            Open = price,
            High = price,
            Low = price,
            Close = price
        });
        return result;
    }

    /// <summary>
    /// Matches bars by exact start time, so it relies on the existing bars being aligned to the
    /// same session grid as GetBarStart.
    /// </summary>
    private static IReadOnlyList<BarDto> MergeOnSessions(IReadOnlyList<BarDto> bars, BarDto update,
        DateTimeOffset start, bool keepClose)
    {
        var last = bars[^1];
        if (start < last.Time)
        {
            // Only the second last bar can still be extended; older bars are left unchanged.
            if (bars.Count < 2 || start != bars[^2].Time) return bars;
            var updated = new List<BarDto>(bars);
            updated[^2] = Extend(bars[^2], update, keepClose);
            return updated;
        }

        var result = new List<BarDto>(bars.Count + 1);
        result.AddRange(bars.Take(bars.Count - 1));

        if (start == last.Time)
        {
            result.Add(Extend(last, update, keepClose));
            return result;
        }

        result.Add(last);
        result.Add(new BarDto
        {
            Time = start,
            Open = update.Open,
            High = update.High,
            Low = update.Low,
            Close = update.Close,
            Volume = update.Volume
        });
        return result;
    }

    /// <summary>
    /// The start of the bar, to which the timestamp belongs to, considering the trading sessions.
    /// The grid start is never after the timestamp, as it would result in a bar that has not happened yet.
    /// </summary>
    public static DateTimeOffset GetBarStart(DateTimeOffset time, TimeSpan length, TradingScheduleDto sessions)
    {
        var zone = sessions.Zone;
        // The grid is laid from local midnight in the session zone, so bars line up with local
        // clock times rather than UTC.
        var local = TimeZoneInfo.ConvertTime(time, zone).DateTime;
        var midnight = local.Date;

        // Integer division floors to the grid, e.g. 09:47 with 15 minute bars gives 39 slots, so
        // the start is 09:45.
        var ticks = (local - midnight).Ticks / length.Ticks;
        var startLocal = midnight.AddTicks(ticks * length.Ticks);

        // The offset is looked up for the local start itself, so a daylight saving change between
        // start and timestamp gives the start its own offset.
        var start = new DateTimeOffset(startLocal, zone.GetUtcOffset(startLocal));
        // Across a daylight saving change the computed start can land after the timestamp; it is
        // clamped so no bar starts in the future.
        if (start > time) start = time;

        var sessionStart = sessions.GetSessionStart(time);
        // A session opening after the grid start moves the bar start to the session start, e.g. a
        // 09:30 open with hourly bars starts the first bar at 09:30 instead of 09:00.
        return sessionStart > start ? sessionStart.Value : start;
    }

    private static BarDto Extend(BarDto bar, BarDto update, bool keepClose) => new()
    {
        Time = bar.Time,
        Open = bar.Open,
        High = Math.Max(bar.High, update.High),
        Low = Math.Min(bar.Low, update.Low),
        Close = keepClose ? bar.Close : update.Close,
        Volume = bar.Volume + update.Volume
    };

    /// <summary>
    /// The start of a new bar, which is aligned to the timeframe grid from the previous bar.
    /// </summary>
    public static DateTimeOffset GetGridTime(DateTimeOffset lastTime, DateTimeOffset time, TimeSpan length) =>
        lastTime + TimeSpan.FromTicks(length.Ticks * ((time - lastTime).Ticks / length.Ticks));

    /// <summary>
    /// Prepends the older bars that lie before the first of <paramref name="bars"/>, removing duplicate timestamps.
    /// If there are none, it returns <paramref name="bars"/> as is.
    /// </summary>
    public static IReadOnlyList<BarDto> Prepend(IReadOnlyList<BarDto> older, IReadOnlyList<BarDto> bars)
    {
        // The GroupBy keeps the last bar per timestamp, so among duplicates the later entry in
        // older wins.
        var cached = (bars.Count > 0 ? older.Where(x => x.Time < bars[0].Time) : older)
            .GroupBy(x => x.Time).Select(x => x.Last()).OrderBy(x => x.Time).ToList();
        // Returning the original instance when nothing is prepended lets callers detect no change
        // by reference.
        if (cached.Count == 0) return bars;

        cached.AddRange(bars);
        return cached;
    }

    /// <summary>
    /// Replaces the bars from the first recent bar on with the recent ones.
    /// </summary>
    public static IReadOnlyList<BarDto> ReplaceRecent(this IReadOnlyList<BarDto> bars, IReadOnlyList<BarDto> recent)
    {
        if (recent.Count == 0) return bars;
        var from = recent[0].Time;

        var merged = bars.Where(x => x.Time < from).ToList();
        merged.AddRange(recent);
        return merged;
    }

    /// <summary>
    /// The index of the first bar of <paramref name="previous"/> inside <paramref name="next"/>, found by time.
    /// -1 if either list is empty or the time is not found.
    /// </summary>
    public static int GetPrependedCount(IReadOnlyList<BarDto> previous, IReadOnlyList<BarDto> next)
    {
        // The binary search assumes next is sorted by time, oldest first.
        if (previous.Count == 0 || next.Count == 0) return -1;

        var time = previous[0].Time;
        int low = 0, high = next.Count - 1;
        while (low <= high)
        {
            int middle = low + (high - low) / 2;
            var middleTime = next[middle].Time;
            if (middleTime == time) return middle;
            if (middleTime < time) low = middle + 1;
            else high = middle - 1;
        }
        return -1;
    }

    /// <summary>
    /// The bars within the span, ordered by time.
    /// For timeframes longer than intraday, the span starts one day earlier.
    /// </summary>
    public static IReadOnlyList<BarDto> CutToSpan(IEnumerable<BarDto> bars, DateTimeOffset from, DateTimeOffset to,
        ChartTimeframe timeframe)
    {
        // Non-intraday bars may be stamped before the requested start in UTC, so one extra day is
        // included to avoid dropping the first bar.
        var start = timeframe.IsIntraday() ? from : from - TimeSpan.FromDays(1);

        var result = new List<BarDto>();
        result.AddRange(bars.Where(x => x.Time >= start && x.Time < to).OrderBy(x => x.Time));
        return result;
    }

    /// <summary>
    /// The cache key of bars pinned to a span.
    /// </summary>
    public static string GetSpanCacheKey(string instrumentId, ChartTimeframe timeframe, bool useRth,
        DateTimeOffset from, DateTimeOffset to) =>
        $"{GetCacheKey(instrumentId, timeframe, useRth)}_span{from.ToUnixTimeSeconds()}-{to.ToUnixTimeSeconds()}";

    /// <summary>
    /// A history duration that covers the span: seconds up to one day, days beyond.
    /// </summary>
    public static HistoryDurationDto GetSpanDuration(TimeSpan span) => span <= TimeSpan.FromDays(1)
        ? HistoryDurationDto.Seconds(Math.Max(1, (long)Math.Ceiling(span.TotalSeconds)))
        : HistoryDurationDto.Days((long)Math.Ceiling(span.TotalDays));

    /// <summary>
    /// The end of an earlier second bar page: the last trading end, if it is not before the given time.
    /// Otherwise the given time, while it lies before now, and null after that.
    /// </summary>
    public static DateTimeOffset? GetSecondBarsEnd(TradingScheduleDto sessions, DateTimeOffset before, DateTimeOffset now)
    {
        // Looks back up to 14 for the last trading end before the given time; the unit is defined
        // by GetLastTradingEnd.
        var end = sessions?.GetLastTradingEnd(before, 14);
        // Returning null once the time reaches now stops paging forward into the future.
        if (end == null || end < before) return before < now ? before : null;

        return end;
    }

    /// <summary>
    /// The cache key of an older history request, which ends at the given time.
    /// </summary>
    public static string GetOlderCacheKey(string instrumentId, ChartTimeframe timeframe,
        bool useRth, DateTimeOffset before) =>
        $"{GetCacheKey(instrumentId, timeframe, useRth, timeframe.GetPageDuration())}_to{before.ToUnixTimeSeconds()}";

    /// <summary>
    /// Gets a cache key for a chart series request.
    /// </summary>
    public static string GetCacheKey(string instrumentId, ChartTimeframe timeframe, bool useRth,
        HistoryDurationDto? duration = null) =>
        $"{instrumentId}_{timeframe}_{(useRth ? "rth" : "all")}"
        + (duration == null || duration == timeframe.GetDuration() ? "" : "_" + duration.Value.GetCacheKeyPart());
}
