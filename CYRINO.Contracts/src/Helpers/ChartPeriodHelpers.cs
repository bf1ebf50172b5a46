using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Logic for <see cref="ChartPeriod"/>.
/// </summary>
public static class ChartPeriodHelpers
{
    /// <summary>Durations offered for rolling history, shortest first.</summary>
    private static readonly int[] DurationDays = [2, 3, 8, 32, 93, 185, 365];

    public const string CustomDisplayName = "Custom";

    public static IReadOnlyList<ChartPeriod> RollingPeriods { get; } =
    [
        ChartPeriod.OneDay,
        ChartPeriod.TwoDays,
        ChartPeriod.SevenDays,
        ChartPeriod.OneMonth,
        ChartPeriod.ThreeMonths,
        ChartPeriod.SixMonths,
        ChartPeriod.OneYear,
        ChartPeriod.FiveYears
    ];

    public static IReadOnlyList<ChartPeriod> CalendarPeriods { get; } =
    [
        ChartPeriod.Today,
        ChartPeriod.ThisWeek,
        ChartPeriod.ThisMonth,
        ChartPeriod.ThisYear
    ];

    public static IReadOnlyList<ChartPeriod> AllPeriods { get; } =
        [ ChartPeriod.Auto, .. RollingPeriods, .. CalendarPeriods ];

    public static bool IsCalendar(ChartPeriod period) => CalendarPeriods.Contains(period);

    /// <summary>Sub-minute bars don't offer periods.</summary>
    public static bool SupportsPeriods(this ChartTimeframe timeframe) => !ChartTimeframeHelpers.IsSubMinute(timeframe);

    /// <summary>A period the bars of <paramref name="timeframe"/> can serve.</summary>
    public static ChartPeriod GetEffectivePeriod(this ChartPeriod period, ChartTimeframe timeframe) =>
        SupportsPeriods(timeframe) ? period : ChartPeriod.Auto;

    public static string GetDisplayName(this ChartPeriod period) => period switch
    {
        ChartPeriod.OneDay => "1 day",
        ChartPeriod.TwoDays => "2 days",
        ChartPeriod.SevenDays => "7 days",
        ChartPeriod.OneMonth => "1 month",
        ChartPeriod.ThreeMonths => "3 months",
        ChartPeriod.SixMonths => "6 months",
        ChartPeriod.OneYear => "1 year",
        ChartPeriod.FiveYears => "5 years",
        ChartPeriod.Today => "Today",
        ChartPeriod.ThisWeek => "This week",
        ChartPeriod.ThisMonth => "This month",
        ChartPeriod.ThisYear => "This year",
        _ => "Auto",
    };

    /// <summary>
    /// <paramref name="period"/> as a moment: rolling periods are instants, calendar periods the local midnight
    /// of the day they're anchored to. <c>null</c> for Auto.
    /// </summary>
    public static DateTimeOffset? GetStart(ChartPeriod period, DateTimeOffset now, TimeZoneInfo zone)
    {
        var today = DisplayTimeHelpers.ToZone(now, zone).Date;

        return period switch
        {
            ChartPeriod.OneDay => now.AddDays(-1),
            ChartPeriod.TwoDays => now.AddDays(-2),
            ChartPeriod.SevenDays => now.AddDays(-7),
            ChartPeriod.OneMonth => now.AddMonths(-1),
            ChartPeriod.ThreeMonths => now.AddMonths(-3),
            ChartPeriod.SixMonths => now.AddMonths(-6),
            ChartPeriod.OneYear => now.AddYears(-1),
            ChartPeriod.FiveYears => now.AddYears(-5),

            ChartPeriod.Today => GetMidnight(today, zone),
            ChartPeriod.ThisWeek => GetMidnight(today.AddDays(-((7 + (int)today.DayOfWeek - 1) % 7)), zone),
            ChartPeriod.ThisMonth => GetMidnight(new DateTime(today.Year, today.Month, 1), zone),
            ChartPeriod.ThisYear => GetMidnight(new DateTime(today.Year, 1, 1), zone),

            _ => null,
        };
    }

    /// <summary>
    /// The longest period a timeframe's bars are guaranteed to hold, <c>null</c> if there is no limit.
    /// </summary>
    public static ChartPeriod? GetLongestPeriod(ChartTimeframe timeframe) => timeframe switch
    {
        ChartTimeframe.OneMinute => ChartPeriod.SevenDays,
        ChartTimeframe.TwoMinutes => ChartPeriod.SevenDays,
        ChartTimeframe.ThreeMinutes => ChartPeriod.SevenDays,
        ChartTimeframe.FiveMinutes => ChartPeriod.OneMonth,
        ChartTimeframe.TenMinutes => ChartPeriod.OneMonth,
        ChartTimeframe.FifteenMinutes => ChartPeriod.ThreeMonths,
        ChartTimeframe.ThirtyMinutes => ChartPeriod.ThreeMonths,
        ChartTimeframe.OneHour => ChartPeriod.OneYear,
        ChartTimeframe.TwoHours => ChartPeriod.OneYear,
        _ => null,
    };

    /// <summary>
    /// The range of <paramref name="timeframe"/> bars <paramref name="period"/> needs: the duration to load,
    /// where it starts, and the period it was clamped to.
    /// </summary>
    public static ChartRangeDto GetRange(ChartPeriod period, ChartTimeframe timeframe, DateTimeOffset now, TimeZoneInfo zone)
    {
        period = GetEffectivePeriod(period, timeframe);

        var duration = ChartTimeframeHelpers.GetDuration(timeframe);

        // Auto has no start, so it never reaches the clamp below.
        if (GetStart(period, now, zone) is not { } from)
        {
            // Auto loads the timeframe's own duration.
            return new ChartRangeDto { Duration = duration };
        }

        ChartPeriod? limitedTo = null;

        // The bars aren't guaranteed to reach further back than the timeframe's longest period.
        if (GetLongestPeriod(timeframe) is { } longest && GetStart(longest, now, zone) is { } limit && from < limit)
        {
            from = limit;
            limitedTo = longest;
        }

        // Rounds up so a part day counts whole; a 36 hour span is 2 days. Coarse timeframes are
        // then raised to their minimum, so a daily chart of Today still asks for 7 days.
        var days = Math.Max((int)Math.Ceiling((now - from).TotalDays), GetMinimumDays(timeframe));

        return new ChartRangeDto
        {
            Duration = days + 1 <= ChartTimeframeHelpers.GetDurationSpan(timeframe).TotalDays
                ? duration
                : GetDuration(days),
            From = from,
            LimitedTo = limitedTo,
        };
    }

    /// <summary>The shortest multi day span that covers <paramref name="days"/>.</summary>
    public static HistoryDurationDto GetDuration(int days)
    {
        foreach (var span in DurationDays)
        {
            // One day of slack over the asked span, so 7 days picks 8 and 31 picks 32.
            if (days + 1 <= span)
            {
                return HistoryDurationDto.Days(span);
            }
        }

        // Past the longest day span, whole years are counted on 366 days, so 400 days asks for 2
        // years.
        return HistoryDurationDto.Years((int)Math.Ceiling(days / 366.0));
    }

    /// <summary>Index of the first bar that ends after <paramref name="from"/>.</summary>
    public static int GetFirstIndex(IReadOnlyList<BarDto> bars, DateTimeOffset from, ChartTimeframe timeframe, TimeZoneInfo zone)
    {
        // An intraday start is the moment itself, anything coarser the day it falls on.
        var start = ChartTimeframeHelpers.IsIntraday(timeframe)
            ? from
            : new DateTimeOffset(DisplayTimeHelpers.ToZone(from, zone).Date, TimeSpan.Zero);

        // The bars are in time order, so search for the first one ending after the start.
        var lower = 0;
        var upper = bars.Count;

        while (lower < upper)
        {
            var middle = lower + (upper - lower) / 2;

            // A bar ending exactly at the start is before it, so the result is the count of bars
            // when none end after it, and 0 on an empty list.
            if (ChartTimeframeHelpers.GetBarEnd(timeframe, bars[middle].Time) <= start)
            {
                lower = middle + 1;
            }
            else
            {
                upper = middle;
            }
        }

        return lower;
    }

    /// <summary>
    /// The part of history <paramref name="period"/> shows, as moments to open the range between.
    /// Rolling periods and clamped ranges start at their moment. Calendar periods cover their whole days:
    /// daily and coarser bars on one slot per day, week or month, intraday bars on the sessions of
    /// <paramref name="sessions"/>. Without sessions an intraday calendar period is an ordinary range.
    /// <c>null</c> for Auto.
    /// </summary>
    public static ChartWindowDto? GetWindow(ChartPeriod period, ChartTimeframe timeframe, DateTimeOffset now, TimeZoneInfo zone, TradingScheduleDto? sessions)
    {
        // Sub-minute bars only offer Auto.
        period = GetEffectivePeriod(period, timeframe);

        var range = GetRange(period, timeframe, now, zone);

        // Auto has no moment to bound.
        if (range.From is not { } from)
        {
            return null;
        }

        // Clamped, the range starts at a moment rather than the day it anchors to, so a calendar period
        // reads as that moment on.
        if (!IsCalendar(period) || range.LimitedTo is not null)
        {
            return new ChartWindowDto { Start = from };
        }

        if (!ChartTimeframeHelpers.IsIntraday(timeframe))
        {
            return GetDayWindow(period, timeframe, from, now, zone, sessions);
        }

        // Without sessions the trading day can't be placed, so the range is an ordinary one.
        return sessions is null ? new ChartWindowDto { Start = from } : GetSessionWindow(period, timeframe, now, sessions);
    }

    /// <summary>
    /// The time of the slot at <paramref name="index"/>: a bar's own time within the bars, past them the
    /// following <paramref name="slotTimes"/>, and past those one <paramref name="barLength"/> at a time.
    /// </summary>
    public static DateTimeOffset GetSlotTime(IReadOnlyList<BarDto> bars, int index, IReadOnlyList<DateTimeOffset>? slotTimes, TimeSpan barLength)
    {
        if (index < bars.Count)
        {
            // Negative indices clamp to the first bar, which needs at least one bar.
            return bars[Math.Max(0, index)].Time;
        }

        var after = index - bars.Count;

        if (slotTimes is { Count: > 0 })
        {
            // The first slot time after the last loaded bar leads the extrapolation.
            var lastBar = bars[^1].Time;

            var lower = 0;
            var upper = slotTimes.Count;

            while (lower < upper)
            {
                var middle = lower + (upper - lower) / 2;

                // Slot times equal to the last bar's time are skipped, so lower points at the
                // first slot strictly after it.
                if (slotTimes[middle] <= lastBar)
                {
                    lower = middle + 1;
                }
                else
                {
                    upper = middle;
                }
            }

            // Past the last slot time, go on a bar length at a time; with no slot time after the bars,
            // from the last bar.
            return lower + after < slotTimes.Count
                ? slotTimes[lower + after]
                : (lower < slotTimes.Count
                    ? slotTimes[^1] + (barLength * (lower + after - slotTimes.Count + 1))
                    : bars[^1].Time + (barLength * (after + 1)));
        }

        return bars[^1].Time + (barLength * (after + 1));
    }

    private static ChartWindowDto GetSessionWindow(
        ChartPeriod period,
        ChartTimeframe timeframe,
        DateTimeOffset now,
        TradingScheduleDto schedule)
    {
        // Today is taken in the exchange's zone, not the display zone.
        var today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, schedule.Zone).DateTime);

        var current = today;

        // A session running now may belong to yesterday or tomorrow: an overnight session counts
        // on the day it closes.
        foreach (var session in GetSessions(schedule, today.AddDays(-1), today.AddDays(1)))
        {
            if (session.Start <= now && now < session.End)
            {
                current = session.Day;
                break;
            }
        }

        var (first, last) = GetDates(period, current);

        // Starts a day early so an overnight session closing on the first day is found, then keeps
        // sessions by their own day.
        var sessions = GetSessions(schedule, first.AddDays(-1), last)
            .Where(_ => _.Day >= first && _.Day <= last)
            .ToList();

        var barLength = ChartTimeframeHelpers.GetBarLength(timeframe);

        // Each session's start, then the bar grid up to the session's end.
        var slotTimes = new SortedSet<DateTimeOffset>();

        foreach (var session in sessions)
        {
            var dayStart = session.WallStart.Date;
            // The wall clock end is the wall start plus the real length, so a session crossing a
            // daylight saving change ends off by the shift.
            var dayEnd = session.WallStart + (session.End - session.Start);
            slotTimes.Add(session.Start);

            // The grid is counted from midnight, so a session opening off the grid shares its marks with the others.
            var tick = (session.WallStart - dayStart).Ticks / barLength.Ticks + 1;

            for (var slot = dayStart.AddTicks(tick * barLength.Ticks); slot < dayEnd; slot += barLength)
            {
                // Each mark takes the offset of its own wall time, so marks after a daylight
                // saving change keep their local place.
                slotTimes.Add(new DateTimeOffset(slot, schedule.Zone.GetUtcOffset(slot)));
            }
        }

        return new ChartWindowDto
        {
            Start = sessions.Count > 0 ? sessions[0].Start : GetMidnight(first.ToDateTime(TimeOnly.MinValue), schedule.Zone),
            End = sessions.Count > 0
                ? sessions.Max(_ => _.End)
                : GetMidnight(last.AddDays(1).ToDateTime(TimeOnly.MinValue), schedule.Zone),
            SlotTimes = [.. slotTimes],
        };
    }

    private static ChartWindowDto GetDayWindow(
        ChartPeriod period,
        ChartTimeframe timeframe,
        DateTimeOffset from,
        DateTimeOffset now,
        TimeZoneInfo zone,
        TradingScheduleDto? schedule)
    {
        var (first, last) = GetDates(period, DateOnly.FromDateTime(DisplayTimeHelpers.ToZone(now, zone).DateTime));

        // Without sessions the trading days are the weekdays.
        var slotTimes = new List<DateTimeOffset>();

        if (timeframe == ChartTimeframe.OneMonth)
        {
            // The provider buckets monthly bars into calendar months.
            for (var day = new DateOnly(first.Year, first.Month, 1); day <= last; day = day.AddMonths(1))
            {
                slotTimes.Add(ToUtcDate(day));
            }
        }
        else if (timeframe == ChartTimeframe.OneWeek)
        {
            // And weekly bars into ISO calendar weeks, Monday through Sunday.
            for (var day = GetMonday(first); day <= last; day = day.AddDays(7))
            {
                slotTimes.Add(ToUtcDate(day));
            }
        }
        else
        {
            // With a schedule, trading days are those with sessions; without it, weekdays.
            for (var day = first; day <= last; day = day.AddDays(1))
            {
                if (schedule is { } ? TradingHoursHelpers.GetSessions(schedule, day).Count > 0 : day.DayOfWeek is not (DayOfWeek.Saturday or DayOfWeek.Sunday))
                {
                    slotTimes.Add(ToUtcDate(day));
                }
            }
        }

        return new ChartWindowDto
        {
            Start = from,

            // The end of the period's last day, so the whole period is laid out before all of it has traded.
            End = ToUtcDate(last.AddDays(1)),

            SlotTimes = slotTimes,
        };
    }

    /// <summary>The days a calendar period covers, anchored to <paramref name="day"/>.</summary>
    private static (DateOnly First, DateOnly Last) GetDates(ChartPeriod period, DateOnly day) => period switch
    {
        ChartPeriod.ThisWeek => (GetMonday(day), GetMonday(day).AddDays(6)),
        ChartPeriod.ThisMonth => (new DateOnly(day.Year, day.Month, 1), new DateOnly(day.Year, day.Month, 1).AddMonths(1).AddDays(-1)),
        ChartPeriod.ThisYear => (new DateOnly(day.Year, 1, 1), new DateOnly(day.Year, 12, 31)),
        _ => (day, day),
    };

    private static DateOnly GetMonday(DateOnly day) => day.AddDays(-(7 + (int)day.DayOfWeek - 1) % 7);

    /// <summary>The provider's bucket boundaries: midnight UTC.</summary>
    private static DateTimeOffset ToUtcDate(DateOnly day) => new DateTimeOffset(day.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);

    /// <summary>
    /// Every session of <paramref name="schedule"/> in the inclusive date range, on the exchange's own times.
    /// </summary>
    private static IEnumerable<Session> GetSessions(TradingScheduleDto schedule, DateOnly from, DateOnly to)
    {
        // Inclusive of both ends; from after to gives no sessions.
        for (var day = from; day <= to; day = day.AddDays(1))
        {
            foreach (var hours in TradingHoursHelpers.GetSessions(schedule, day).OrderBy(_ => _.Start))
            {
                var wallStart = day.ToDateTime(hours.Start);
                // A wall time in a daylight saving gap or overlap gets whatever offset
                // GetUtcOffset gives it.
                var start = new DateTimeOffset(wallStart, schedule.Zone.GetUtcOffset(wallStart));
                var end = start + hours.Length;

                // A session overnight belongs to the day it closes on.
                var openDay = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(end.AddTicks(-1), schedule.Zone).DateTime);

                yield return new Session(openDay, wallStart, start, end);
            }
        }
    }

    private readonly record struct Session(DateOnly Day, DateTime WallStart, DateTimeOffset Start, DateTimeOffset End)
    {
    }

    /// <summary>
    /// The fewest days a timeframe's range covers, so coarse bars still load more than a handful of them.
    /// </summary>
    private static int GetMinimumDays(ChartTimeframe timeframe) => timeframe switch
    {
        ChartTimeframe.OneDay => 7,
        ChartTimeframe.OneWeek => 31,
        ChartTimeframe.OneMonth => 366,

        _ => 1,
    };

    /// <summary>The first instant of a day, moved past a daylight saving gap it falls in.</summary>
    private static DateTimeOffset GetMidnight(DateTime date, TimeZoneInfo zone)
    {
        // Unspecified kind makes the zone read the value as its own wall time.
        var local = DateTime.SpecifyKind(date.Date, DateTimeKind.Unspecified);

        // Midnight doesn't always exist, a clocks-forward start of day lands a moment later.
        while (zone.IsInvalidTime(local))
        {
            // Stepping 15 minutes at a time reaches the first valid time after the gap, whatever
            // the gap's length.
            local = local.AddMinutes(15);
        }

        return new DateTimeOffset(local, zone.GetUtcOffset(local));
    }
}
