using System.Globalization;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure decisions behind the ⚡ earnings badge, kept free of I/O so they can be tested directly. They combine the
/// result feeds, decide what is still worth asking for, and work out when the next poll should happen.
/// </summary>
public static class EarningsResultHelpers
{
    /// <summary>
    /// Joins every feed's answer into one result per symbol and date, taking the record that has figures
    /// when the two disagree.
    /// </summary>
    public static IReadOnlyList<EarningsResultDto> Merge(IEnumerable<IEnumerable<EarningsResultDto>> answers)
    {
        // Keyed by the canonical symbol, so "BRK.B", "brk/b" and "BRK-B" on the same date fold
        // into one result.
        var merged = new Dictionary<(string Symbol, DateOnly Date), EarningsResultDto>();
        // Remembers first-seen order, so the output follows the feeds' order rather than the
        // dictionary's.
        var order = new List<(string Symbol, DateOnly Date)>();

        foreach (var answer in answers)
        {
            foreach (var result in answer)
            {
                // A blank symbol has no usable key and is dropped.
                if (result.Symbol.Length == 0)
                {
                    continue;
                }

                var key = (GetSymbolKey(result.Symbol), result.Date);

                if (merged.TryGetValue(key, out var existing))
                {
                    merged[key] = Combine(existing, result);
                }
                else
                {
                    // Copied so later combines never mutate a feed's own record.
                    merged[key] = Copy(result);
                    order.Add(key);
                }
            }
        }

        return order.Select(k => merged[k]).ToList();
    }

    /// <summary>
    /// Keeps the row with figures when there is one to keep, and from then on only fills gaps:
    /// the filing link when missing, and the earliest report time.
    /// </summary>
    public static EarningsResultDto Combine(EarningsResultDto? kept, EarningsResultDto incoming)
    {
        if (kept == null)
        {
            return Copy(incoming);
        }

        // The kept row wins ties; incoming replaces it only when incoming has figures and kept has
        // none.
        var primary = kept.HasFigures || !incoming.HasFigures ? kept : incoming;
        var other = ReferenceEquals(primary, kept) ? incoming : kept;
        var merged = Copy(primary);
        // The primary may come straight from an earlier copy, so the symbol is uppercased again to
        // hold the rule for every merged row.
        merged.Symbol = merged.Symbol.ToUpperInvariant();

        merged.FilingUrl ??= other.FilingUrl;

        // Takes the earlier report time, and fills it when the primary has none.
        if (other.ReportedAt is { } earliest
            && (merged.ReportedAt is not { } own || earliest < own))
        {
            merged.ReportedAt = earliest;
        }

        return merged;
    }

    /// <summary>The calendar side: an earnings event with no figures yet.</summary>
    public static bool NeedsResult(CalendarEventDto item, EarningsResultDto? known)
    {
        // An explicit false and a null known result both count as "no figures yet".
        return item.Kind == CalendarEventKind.Earnings
            && item.Symbol.Length > 0
            && item.EpsActual == null
            && !(known?.HasFigures == true);
    }

    /// <summary>
    /// Which days worth checking out of one window. Only the latest few matter for "is it out yet?":
    /// today and the three days before it.
    /// </summary>
    public static IReadOnlyList<DateOnly> GetLookupDays(DateOnly start, DateOnly end, DateOnly today)
    {
        var days = new List<DateOnly>();

        // Walks today minus three through today, then keeps only days inside the window; a window
        // wholly before today minus three yields an empty list.
        for (var day = today.AddDays(-3); day <= today; day = day.AddDays(1))
        {
            if (day >= start && day <= end)
            {
                days.Add(day);
            }
        }

        return days;
    }

    /// <summary>
    /// The earnings surprise as a percent: the feed's own figure when it sends one, otherwise the actual
    /// against the estimate.
    /// </summary>
    public static decimal? GetSurprisePercent(decimal? estimate, EarningsResultDto? result)
    {
        if (result?.EpsActual is not { } actual)
        {
            return null;
        }

        if (result.EpsSurprisePercent is { } given)
        {
            return given;
        }

        // A zero estimate would divide by zero, so no percent is given.
        if (estimate is not { } target || target == 0)
        {
            return null;
        }

        // Divides by the magnitude so a beat stays positive for a negative estimate: actual -0.5
        // against -1.0 gives 50.00.
        return Math.Round((actual - target) / Math.Abs(target) * 100m, 2);
    }

    /// <summary>
    /// When to ask again. Inside the window the next ask follows the session's cadence, clipped to the
    /// window's edges; before it the delay is the gap in; after it, nothing.
    /// </summary>
    public static TimeSpan? GetPollDelay(DateTimeOffset now, TimeSpan interval, TimeZoneInfo zone)
    {
        var local = TimeZoneInfo.ConvertTime(now, zone);
        // The wall-clock time in the given zone; the date part is dropped, so the window is the
        // same every day.
        var clock = TimeOnly.FromDateTime(local.DateTime);

        if (clock >= EarningsResultConstants.PollEnd)
        {
            return null;
        }

        if (clock < EarningsResultConstants.PollStart)
        {
            // Before the window, the delay runs exactly to its start.
            return EarningsResultConstants.PollStart - clock;
        }

        // The interval is floored at the minimum, so a zero or tiny cadence cannot spin.
        var gap = interval < EarningsResultConstants.MinPollInterval ? EarningsResultConstants.MinPollInterval : interval;
        var toEnd = EarningsResultConstants.PollEnd - clock;

        // Never overshoots the window's end, so the last poll lands on it.
        return gap < toEnd ? gap : toEnd;
    }

    /// <summary>
    /// How often the SEC filings index is worth reading at this time of day: faster inside the busy
    /// windows, slower outside them.
    /// </summary>
    public static TimeSpan GetSecInterval(DateTimeOffset now, TimeZoneInfo zone)
    {
        var local = TimeZoneInfo.ConvertTime(now, zone);
        var time = TimeOnly.FromDateTime(local.DateTime);

        // Each window is half-open: its start is inside, its end is not.
        return EarningsResultConstants.SecFastWindows.Any(window => time >= window.Item1 && time < window.Item2)
            ? EarningsResultConstants.SecFastInterval
            : EarningsResultConstants.SecInterval;
    }

    /// <summary>
    /// What the badge's tooltip says about where the time came from. <paramref name="formatTime"/> decides
    /// how the SEC filing time is shown, so callers choose their own display timezone.
    /// </summary>
    public static string Describe(EarningsResultDto? result, Func<DateTimeOffset, string> formatTime)
    {
        if (result == null)
        {
            return string.Empty;
        }

        var parts = new List<string>();

        if (result.HasFigures)
        {
            parts.Add($"EPS from {result.Source}");
        }

        if (result.FilingUrl != null)
        {
            parts.Add(result.ReportedAt is { } at
                ? $"8-K filed {formatTime(at)} (SEC EDGAR)"
                : "8-K filed (SEC EDGAR)");
        }
        else if (!result.HasFigures)
        {
            parts.Add($"Reported ({result.Source})");
        }

        return string.Join(" · ", parts);
    }

    /// <summary>Whether the reading changed this poll — how the board sees that a result landed.</summary>
    public static bool IsActualUpdate(decimal? previous, decimal? current)
    {
        // A reading cleared to null is not counted as an update.
        return current != null && current != previous;
    }

    /// <summary>
    /// Whether a tile should say "just updated": the actual landed at <paramref name="updatedAt"/> and the
    /// highlight duration has not yet passed. Null: the actual was not touched.
    /// </summary>
    public static bool IsActualFresh(DateTimeOffset? updatedAt, DateTimeOffset now)
    {
        // An update time in the future is not fresh, so clock skew cannot light a tile early.
        return updatedAt is { } at && now >= at && now - at < EarningsResultConstants.ActualHighlightDuration;
    }

    /// <summary>
    /// When the next fading highlight lapses, for the board's one-shot wake-up. Null: nothing is highlighted.
    /// </summary>
    public static DateTimeOffset? GetNextHighlightEnd(IEnumerable<DateTimeOffset> updates, DateTimeOffset now)
    {
        DateTimeOffset? next = null;

        foreach (var at in updates)
        {
            if (IsActualFresh(at, now))
            {
                var end = at + EarningsResultConstants.ActualHighlightDuration;

                // The soonest lapse is kept, so one wake-up is enough to fade the first tile.
                if (next is not { } soonest || end < soonest)
                {
                    next = end;
                }
            }
        }

        return next;
    }

    /// <summary>How the symbol matching rule canonicalises a ticker style.</summary>
    public static string GetSymbolKey(string symbol)
    {
        return symbol.Trim().ToUpperInvariant().Replace('/', '-').Replace('.', '-');
    }

    /// <summary>A day as a Finnhub calendar query parameter.</summary>
    public static string FormatDay(this DateOnly day)
    {
        return day.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static EarningsResultDto Copy(EarningsResultDto result)
    {
        return new EarningsResultDto
        {
            Symbol = result.Symbol.ToUpperInvariant(),
            Date = result.Date,
            EpsActual = result.EpsActual,
            EpsSurprisePercent = result.EpsSurprisePercent,
            ReportedAt = result.ReportedAt,
            Source = result.Source,
            FilingUrl = result.FilingUrl,
        };
    }
}
