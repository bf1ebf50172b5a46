using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

/// Generic maintenance of the durable prop-rule state.
public static class PropRuleStateHelpers
{
    /// <summary>
    /// Prunes state older than the evaluation horizon and caps the deal history at twenty thousand
    /// entries, keeping the most recent ones.
    /// </summary>
    public static void Prune(this PropAccountStateEntity state, DateOnly today)
    {
        // The 400-day horizon counts back from the firm-zone today passed in.
        var oldest = today.AddDays(-400);
        foreach (var day in state.Requests.Keys.Where(x => x < oldest).ToList())
        {
            state.Requests.Remove(day);
        }

        foreach (var day in state.Opened.Keys.Where(x => x < oldest).ToList())
        {
            state.Opened.Remove(day);
        }

        foreach (var day in state.DayStarts.Keys.Where(x => x < oldest).ToList())
        {
            state.DayStarts.Remove(day);
            // Sources are removed with their day starts so the two maps keep the same keys.
            state.DayStartSources.Remove(day);
        }

        state.TradingDays.RemoveAll(x => x < oldest);
        // The cutoff is midnight UTC, not Prague midnight, so deals near the boundary may be kept
        // or dropped by an hour or two.
        var cutoff = new DateTimeOffset(oldest.ToDateTime(TimeOnly.MinValue), TimeSpan.Zero);
        state.Deals.RemoveAll(x => x.Time < cutoff);
        if (state.Deals.Count > 20000)
        {
            // Sorting by time first makes the removal drop the oldest deals, keeping the 20,000
            // most recent.
            state.Deals.Sort((a, b) => a.Time.CompareTo(b.Time));
            state.Deals.RemoveRange(0, state.Deals.Count - 20000);
        }
    }
}
