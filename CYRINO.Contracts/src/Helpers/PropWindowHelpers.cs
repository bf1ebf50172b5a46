using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.PropRules;

namespace CYRINO.Contracts.Helpers;

/// <summary>Deterministic prop-window math: high impact events, post-break guards, and session gap scanning.</summary>
public static class PropWindowHelpers
{
    /// <summary>Builds restricted events with impact membership and venue currencies applied; unknown countries are dropped.</summary>
    public static IReadOnlyList<PropRestrictedEventDto> GetRestrictedEvents(this IEnumerable<EconomicReleaseDto> releases)
    {
        // Releases without a resolvable time or a mapped currency are dropped. Duplicates on time,
        // country and name collapse to the first seen. Ordering by name breaks ties for a stable
        // result.
        return [.. releases.Where(x => IsHighImpact(x.Country, x.Name))
                .Select(x => new
                {
                    Release = x,
                    Time = EconomicReleaseTimeHelpers.GetReleaseTime(x),
                    Currency = PropRuleConstants.CountryCurrencies.GetValueOrDefault(x.Country)
                })
                .Where(x => x.Time is not null && x.Currency is not null)
                .Select(x => new PropRestrictedEventDto { Time = x.Time!.Value, Country = x.Release.Country, Name = x.Release.Name, Currency = x.Currency! })
                .DistinctBy(x => (x.Time, x.Country, x.Name))
                .OrderBy(x => x.Time)
                .ThenBy(x => x.Name, StringComparer.Ordinal)];
    }

    /// <summary>Gets high impact membership; US releases follow the chart's default event set, others match the configured release name prefixes.</summary>
    public static bool IsHighImpact(string country, string name)
    {
        // The country match is exact and case-sensitive, so a differently cased US name falls
        // through to the prefix table.
        if (string.Equals(country, "United States", StringComparison.Ordinal))
            return ChartEconomicEventHelpers.IsShownByDefault(new EconomicEventKeyDto(country, name));

        IReadOnlyList<string>? closed = PropRuleConstants.HighImpactReleases.GetValueOrDefault(country);
        // Prefix match is case-insensitive, so a configured "CPI" also matches "CPI y/y".
        return closed is not null && closed.Any(x => name.StartsWith(x, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Gets the first event, in the given order, whose currency is in the set and whose time falls within the window of the moment.</summary>
    public static PropRestrictedEventDto? FindEventNear(IEnumerable<PropRestrictedEventDto> events, IReadOnlySet<string> currencies, DateTimeOffset moment, TimeSpan window)
        => events.FirstOrDefault(x => currencies.Contains(x.Currency) && (x.Time - moment).Duration() <= window);

    /// <summary>Gets events in the display window, past one and future lookahead, optionally intersected with currencies.</summary>
    public static IReadOnlyList<PropRestrictedEventDto> GetUpcoming(this IEnumerable<PropRestrictedEventDto> events, IReadOnlySet<string>? currencies, DateTimeOffset now, TimeSpan lookahead)
        => [.. events.Where(x => x.Time >= now - PropRuleConstants.RestrictedEventWindow && x.Time <= now + lookahead &&
            (currencies is null || currencies.Contains(x.Currency))).OrderBy(x => x.Time)];

    /// <summary>Gets merged UTC session intervals from the day before the given moment through the given number of days ahead.</summary>
    public static IReadOnlyList<(DateTimeOffset Start, DateTimeOffset End)> GetSessions(TradingScheduleDto schedule, DateTimeOffset from, int days)
    {
        // The pivot is the local calendar date in the schedule zone, so a session that begins the
        // previous local day is still picked up.
        DateOnly pivot = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(from, schedule.Zone).DateTime);
        List<(DateTimeOffset Start, DateTimeOffset End)> sessions = [];
        // The range is inclusive at both ends: days = 2 scans pivot-1 through pivot+2, which is
        // four days.
        for (DateOnly day = pivot.AddDays(-1); day <= pivot.AddDays(days); day = day.AddDays(1))
            foreach (TradingSessionDto session in TradingHoursHelpers.GetSessions(schedule, day))
            {
                DateTime local = day.ToDateTime(session.Start);
                // The offset is taken at the local start time, and the end is start plus the
                // length. A session that crosses a DST change therefore keeps its elapsed length,
                // not its wall-clock end.
                DateTimeOffset start = new(local, schedule.Zone.GetUtcOffset(local));
                sessions.Add((start, start + session.Length));
            }

        sessions.Sort((a, b) => a.Start.CompareTo(b.Start));
        List<(DateTimeOffset Start, DateTimeOffset End)> merged = [];
        foreach ((DateTimeOffset start, DateTimeOffset end) in sessions)
            if (merged.Count > 0 && start <= merged[^1].End)
            {
                if (end > merged[^1].End)
                    merged[^1] = (merged[^1].Start, end);
            }
            else
                merged.Add((start, end));

        return merged;
    }

    /// <summary>Gets the next closure at least minLength long that is still incomplete at now, scanning ahead lookaheadDays of sessions.</summary>
    public static PropBreakDto? GetNextLongBreak(this TradingScheduleDto schedule, DateTimeOffset now, TimeSpan minLength, int lookaheadDays)
    {
        IReadOnlyList<(DateTimeOffset Start, DateTimeOffset End)> sessions = GetSessions(schedule, now, lookaheadDays);
        for (int i = 0; i + 1 < sessions.Count; i++)
        {
            DateTimeOffset start = sessions[i].End;
            DateTimeOffset end = sessions[i + 1].Start;
            // A gap that already ended before now is skipped. A gap in progress still qualifies,
            // because only its end must lie ahead.
            if (end > now && end - start >= minLength)
                return new PropBreakDto { Start = start, End = end };
        }

        return null;
    }

    /// <summary>Whether a closure starts within the given lead time of now and has not yet ended.</summary>
    public static bool IsBreakNear(PropBreakDto longBreak, DateTimeOffset now, TimeSpan before)
        => longBreak.Start - now <= before && longBreak.End > now;
}
