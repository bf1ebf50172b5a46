using System.Globalization;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Presentation logic for the contract overview, including market state
/// derived from a contract's own trading schedules.
/// </summary>
public static class OverviewHelpers
{
    /// <summary>
    /// The human-readable name for a security type code, e.g. "Stock" for
    /// "STK" and "Crypto" for "CRYPTO". Empty for a missing type, the
    /// security type itself for anything unmapped.
    /// </summary>
    public static string GetSecurityTypeName(string? securityType)
    {
        return securityType?.Trim().ToUpperInvariant() switch
        {
            null or "" => string.Empty,
            "STK" => "Stock",
            "OPT" => "Option",
            "FUT" => "Future",
            "FOP" => "Future option",
            "CASH" => "Forex",
            "IND" => "Index",
            "CRYPTO" => "Crypto",
            "BOND" => "Bond",
            "FUND" => "Mutual fund",
            "CMDTY" => "Commodity",
            "WAR" => "Warrant",
            "CFD" => "CFD",
            "BAG" => "Combo",
            var unmapped => unmapped
        };
    }

    /// <summary>
    /// A plain-language gloss of a security identifier type's identification
    /// system, for a tooltip explaining a "SecId" row, null for a type with no
    /// known gloss so a sparsely populated or unmapped type shows no tooltip
    /// rather than a guess.
    /// </summary>
    public static string? DescribeSecurityId(string? type)
    {
        return type?.Trim().ToUpperInvariant() switch
        {
            "ISIN" => "International Securities Identification Number: the 12-character code that identifies the security worldwide.",
            "CUSIP" => "The 9-character code that identifies a US or Canadian security in clearing and settlement.",
            "SEDOL" => "The 7-character code the London Stock Exchange assigns, used mainly for UK and Irish securities.",
            "FIGI" => "Financial Instrument Global Identifier: Bloomberg's open 12-character code for the instrument.",
            "RIC" => "Reuters Instrument Code: the instrument's ticker on Refinitiv / LSEG data.",
            "WKN" => "Wertpapierkennnummer: the 6-character German securities identification number.",
            "VALOR" => "Valorennummer: the Swiss securities identification number.",
            _ => null
        };
    }

    /// <summary>
    /// Joins a contract's plain-language description with its details
    /// into a single tooltip, dropping either part when it is missing.
    /// </summary>
    public static string? JoinTip(string? description, string? details)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return details;
        }

        return string.IsNullOrWhiteSpace(details) ? description : $"{description}\n\n{details}";
    }

    /// <summary>
    /// Short, state-only market status for the line under the last price at
    /// the given instant: "Open · closes 16:00", "Pre-market · opens 09:30
    /// Thu", "After hours · until 18:00",
    /// or "Closed · opens 09:30 Mon". A trading session that still has a
    /// core session starting inside it reads as pre-market, otherwise as
    /// after hours. Null when there is no zone or no listed session, so a
    /// sparsely populated contract shows nothing rather than a guess.
    /// </summary>
    public static string? DescribeMarketState(
        TradingScheduleDto? trading,
        TradingScheduleDto? regular,
        DateTimeOffset now
    )
    {
        // The zone comes from the trading schedule when present, so both schedules are read in
        // that one zone.
        TradingScheduleDto? preferred = trading ?? regular;

        if (preferred?.Zone is not { } zone)
        {
            return null;
        }

        List<(DateTimeOffset Start, DateTimeOffset End)> regularFlat = GetListedSessions(regular);
        List<(DateTimeOffset Start, DateTimeOffset End)> tradingFlat = GetListedSessions(trading);

        // No trading schedule for this contract → everything listed is regular.
        if (tradingFlat.Count == 0)
        {
            // Reusing the regular list makes every in-session case hit the open branch first,
            // never pre-market or after hours.
            tradingFlat = regularFlat;
        }

        if (tradingFlat.Count == 0)
        {
            return null;
        }

        // The offset is dropped so "today" is the exchange's calendar date, used only to decide
        // whether FormatPoint adds a weekday.
        DateTime localNow = TimeZoneInfo.ConvertTime(now, zone).DateTime;
        DateOnly today = DateOnly.FromDateTime(localNow);

        // Inside a core session right now, whatever the trading mix says.
        foreach ((DateTimeOffset sessionStart, DateTimeOffset sessionEnd) in regularFlat)
        {
            // Comparisons use DateTimeOffset, which compares instants, so the session's zone
            // offset does not matter here; the end is exclusive.
            if (now >= sessionStart && now < sessionEnd)
            {
                return $"Open · closes {FormatPoint(sessionEnd, zone, today)}";
            }
        }

        foreach ((DateTimeOffset start, DateTimeOffset end) in tradingFlat)
        {
            if (now < start || now >= end)
            {
                continue;
            }

            // Only core starts before this trading session ends count, so a later day's open does
            // not turn tonight's after-hours into pre-market.
            IEnumerable<DateTimeOffset> coreStarts = regularFlat
                .Where(x => x.Start > now && x.Start < end)
                .Select(x => x.Start);

            return coreStarts.Any()
                ? $"Pre-market · opens {FormatPoint(coreStarts.Min(), zone, today)}"
                : $"After hours · until {FormatPoint(end, zone, today)}";
        }

        // Both lists are searched because a core session may start before any separately listed
        // trading session.
        IEnumerable<DateTimeOffset> nextStarts = tradingFlat
            .Concat(regularFlat)
            .Where(x => x.Start > now)
            .Select(x => x.Start);

        // With no future session listed the text has no time rather than a guess.
        return nextStarts.Any()
            ? $"Closed · opens {FormatPoint(nextStarts.Min(), zone, today)}"
            : "Closed";
    }

    /// <summary>
    /// Today's trading hours for <paramref name="schedule"/> as a compact
    /// range list, relative to <paramref name="now"/> in the schedule's own
    /// exchange zone: "09:30–16:00", "Closed today", or null when the
    /// schedule does not cover today. Overnight sessions show the true time
    /// of their close on the following day ("18:00–17:00 +1").
    /// </summary>
    public static string? DescribeToday(TradingScheduleDto? schedule, DateTimeOffset now)
    {
        if (schedule is null)
        {
            return null;
        }

        TimeZoneInfo zone = schedule.Zone;
        // A missing key means the schedule does not cover today (null), while an empty list means
        // the exchange lists today as closed.
        DateOnly today = DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(now, zone).DateTime);

        if (!schedule.Days.TryGetValue(today, out IReadOnlyList<TradingSessionDto>? sessions))
        {
            return null;
        }

        if (sessions.Count == 0)
        {
            return "Closed today";
        }

        return string.Join(", ", sessions.Select(x =>
        {
            DateTime sessionStart = today.ToDateTime(x.Start);
            // Length may carry the end past midnight; e.g. 18:00 plus 23 hours ends at 17:00 the
            // next day, giving "18:00–17:00 +1".
            DateTime sessionEnd = sessionStart + x.Length;
            int dayOffset = DateOnly.FromDateTime(sessionEnd).DayNumber - today.DayNumber;
            string range = $"{sessionStart:HH\\:mm}–{sessionEnd:HH\\:mm}";

            return dayOffset > 0 ? $"{range} +{dayOffset}" : range;
        }));
    }

    /// <summary>
    /// Flattens a schedule into absolute sessions in its exchange zone, sorted
    /// by start, with touching or overlapping sessions merged.
    /// </summary>
    private static List<(DateTimeOffset Start, DateTimeOffset End)> GetListedSessions(TradingScheduleDto? schedule)
    {
        List<(DateTimeOffset Start, DateTimeOffset End)> flat = [];

        if (schedule is null)
        {
            return flat;
        }

        TimeZoneInfo zone = schedule.Zone;

        foreach ((DateTimeOffset start, TimeSpan length) in schedule.Days
                     .SelectMany(day => day.Value.Select(x =>
                     {
                         DateTime local = day.Key.ToDateTime(x.Start);

                         // The offset is taken per local time, so sessions on either side of a
                         // daylight-saving change get their own offset.
                         return (Start: new DateTimeOffset(local, zone.GetUtcOffset(local)), x.Length);
                     }))
                     .OrderBy(x => x.Start))
        {
            DateTimeOffset end = start + length;

            // Merge back-to-back sessions; on overlapping data keep the wider.
            if (flat.Count > 0 && start <= flat[^1].End)
            {
                flat[^1] = (flat[^1].Start, end > flat[^1].End ? end : flat[^1].End);

                continue;
            }

            flat.Add((start, end));
        }

        return flat;
    }

    /// <summary>"HH:mm" when the point lands today, else "ddd HH:mm" (invariant culture).</summary>
    private static string FormatPoint(DateTimeOffset point, TimeZoneInfo zone, DateOnly today)
    {
        DateTime local = TimeZoneInfo.ConvertTime(point, zone).DateTime;

        return DateOnly.FromDateTime(local) == today
            ? local.ToString("HH:mm", CultureInfo.InvariantCulture)
            : local.ToString("ddd HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The exchanges a contract may route to, parsed from its comma-separated
    /// "validexchanges" detail (e.g. "SMART,AMEX,NYSE"): blanks
    /// dropped and duplicates removed, order preserved.
    /// </summary>
    public static IReadOnlyList<string> GetValidExchanges(string? validExchanges)
    {
        // Distinct keeps the first occurrence, so "SMART,smart" yields just "SMART" in its
        // original case.
        return (validExchanges ?? string.Empty)
            .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>Formats a tick size for display, empty for a missing one.</summary>
    public static string FormatMinTick(double minTick)
    {
        // Zero or negative means the contract reported no tick, shown as empty text.
        return minTick > 0 ? minTick.ToString("0.##########", CultureInfo.InvariantCulture) : string.Empty;
    }
}
