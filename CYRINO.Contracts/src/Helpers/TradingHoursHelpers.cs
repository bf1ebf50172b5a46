using System;
using System.Collections.Generic;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure, CPU-only queries over a <see cref="TradingScheduleDto"/>: the
/// definition of what counts as a market session.
/// </summary>
public static class TradingHoursHelpers
{
    /// <summary>True when the span overlaps part of a regular trading session.</summary>
    public static bool IsRegular(TradingScheduleDto schedule, DateTimeOffset start, TimeSpan length)
    {
        var end = start + length;
        var zone = schedule.Zone;
        var localStartDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(start, zone).DateTime);
        // The day before is checked for sessions that start on it and run past midnight, and the
        // day after for a span that reaches into the next day's session.
        for (var date = localStartDate.AddDays(-1); date <= localStartDate.AddDays(1); date = date.AddDays(1))
        {
            foreach (var session in GetSessions(schedule, date))
            {
                var sessionStartLocal = date.ToDateTime(session.Start);
                // The offset is taken at the session's own local start, so sessions on either side
                // of a daylight-saving change start at the right instant.
                var sessionStart = new DateTimeOffset(sessionStartLocal, zone.GetUtcOffset(sessionStartLocal));
                // Half-open overlap: a span ending exactly at a session start, or starting exactly
                // at its end, does not count.
                if (start < sessionStart + session.Length && end > sessionStart)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>True when the instant falls inside a regular trading session.</summary>
    public static bool IsTrading(TradingScheduleDto schedule, DateTimeOffset moment)
    {
        var zone = schedule.Zone;
        var localDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(moment, zone).DateTime);
        // Only yesterday and today can hold a session covering the instant, since a session starts
        // on or before the instant's local date.
        for (var date = localDate.AddDays(-1); date <= localDate; date = date.AddDays(1))
        {
            foreach (var session in GetSessions(schedule, date))
            {
                var sessionStartLocal = date.ToDateTime(session.Start);
                var sessionStart = new DateTimeOffset(sessionStartLocal, zone.GetUtcOffset(sessionStartLocal));
                if (moment >= sessionStart && moment < sessionStart + session.Length)
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>The start of the session containing the instant, or null when it is off-hours.</summary>
    public static DateTimeOffset? GetSessionStart(this TradingScheduleDto schedule, DateTimeOffset moment)
    {
        var zone = schedule.Zone;
        var localDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(moment, zone).DateTime);
        for (var date = localDate.AddDays(-1); date <= localDate; date = date.AddDays(1))
        {
            foreach (var session in GetSessions(schedule, date))
            {
                var sessionStartLocal = date.ToDateTime(session.Start);
                var sessionStart = new DateTimeOffset(sessionStartLocal, zone.GetUtcOffset(sessionStartLocal));
                if (moment >= sessionStart && moment < sessionStart + session.Length)
                {
                    return sessionStart;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// The latest session end at or before the given instant, searching back the given
    /// number of schedule days; a session still running at the instant ends at the instant.
    /// </summary>
    public static DateTimeOffset? GetLastTradingEnd(
        this TradingScheduleDto schedule, DateTimeOffset before, int lookbackDays)
    {
        var zone = schedule.Zone;
        var localDate = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(before, zone).DateTime);
        DateTimeOffset? latest = null;
        // Walks back from the instant's local date, including lookbackDays earlier days.
        for (var date = localDate; date >= localDate.AddDays(-lookbackDays); date = date.AddDays(-1))
        {
            foreach (var session in GetSessions(schedule, date))
            {
                var sessionStartLocal = date.ToDateTime(session.Start);
                var sessionStart = new DateTimeOffset(sessionStartLocal, zone.GetUtcOffset(sessionStartLocal));
                // Sessions starting at or after the instant are ignored.
                if (sessionStart >= before)
                {
                    continue;
                }

                var sessionEnd = sessionStart + session.Length;
                // A session still running at the instant is cut off at the instant.
                var end = sessionEnd < before ? sessionEnd : before;
                if (latest is null || end > latest.Value)
                {
                    latest = end;
                }
            }

            // Stops after the first earlier day that has a result; today is always finished first,
            // since a prior-day overnight session can end later than a session earlier today.
            if (latest is not null && date < localDate)
            {
                break;
            }
        }

        return latest;
    }

    /// <summary>
    /// The sessions effective on a local date: the dated override when one exists,
    /// otherwise the weekday schedule; none when neither has an entry.
    /// </summary>
    public static IReadOnlyList<TradingSessionDto> GetSessions(TradingScheduleDto schedule, DateOnly date)
    {
        // A dated entry replaces the weekday schedule even when it is empty, so it can mark a full
        // closure.
        return schedule.Days.TryGetValue(date, out var dated)
               || schedule.Week.TryGetValue(date.DayOfWeek, out dated)
            ? dated
            : Array.Empty<TradingSessionDto>();
    }

    /// <summary>
    /// Resolves a time zone identifier, falling back to the configured alias for that
    /// identifier; null when none of them resolves on the running platform.
    /// </summary>
    public static TimeZoneInfo? FindZone(string? timeZoneId)
    {
        if (string.IsNullOrWhiteSpace(timeZoneId))
        {
            return null;
        }

        var id = timeZoneId.Trim();
        var zone = TryFindZone(id);
        if (zone is not null)
        {
            return zone;
        }

        // The alias is tried only when the trimmed id itself does not resolve.
        return IbTimeZoneConstants.Aliases.TryGetValue(id, out var alias)
            ? TryFindZone(alias)
            : null;
    }

    private static TimeZoneInfo? TryFindZone(string id)
    {
        try
        {
            return TimeZoneInfo.FindSystemTimeZoneById(id);
        }
        catch (Exception ex) when (ex is TimeZoneNotFoundException or InvalidTimeZoneException)
        {
            return null;
        }
    }
}
