using CYRINO.Contracts.Entities;
namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Pure helpers over the trade journal: the trading day and its neighbours, fill merging, and
/// where the past-fills pull starts.
/// </summary>
public static class TradeJournalHelpers
{
    /// <summary>The US market clock the trade day is anchored to.</summary>
    public static TimeZoneInfo GetTradeDayTimeZone() =>
        TimeZoneInfo.TryFindSystemTimeZoneById("America/New_York", out TimeZoneInfo known)
            ? known
            : TimeZoneInfo.Local;

    /// <summary>The trading day a moment falls in, by the market clock.</summary>
    public static DateOnly GetTradeDay(this DateTimeOffset time, TimeZoneInfo zone) =>
        DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(time, zone).DateTime);

    /// <summary>
    /// Folds a fill into the day's fills. A new fill is appended; one already held under the same
    /// exec or trade id gets the details it lacks. True when anything changed.
    /// </summary>
    public static bool MergeFill(this List<FillEntity> fills, FillEntity incoming)
    {
        // Fills without an exec id are never stored.
        if (string.IsNullOrEmpty(incoming.ExecId))
        {
            return false;
        }

        // Matches on exec id, or on trade id only when the incoming one is non-empty, so two fills
        // with empty trade ids never match on that.
        FillEntity? existing = fills.Find(x => x.ExecId == incoming.ExecId
            || (incoming.TradeId.Length > 0 && x.TradeId == incoming.TradeId));
        if (existing is null)
        {
            fills.Add(incoming);
            return true;
        }

        bool changed = false;

        // A flex-report id gives way to the broker's own execution id.
        if (existing.ExecId.StartsWith("flex:", StringComparison.Ordinal)
            && !incoming.ExecId.StartsWith("flex:", StringComparison.Ordinal))
        {
            existing.ExecId = incoming.ExecId;
            changed = true;
        }

        if (incoming.TradeId.Length > 0 && existing.TradeId != incoming.TradeId)
        {
            existing.TradeId = incoming.TradeId;
            changed = true;
        }

        if (existing.Multiplier is null && incoming.Multiplier is not null)
        {
            existing.Multiplier = incoming.Multiplier;
            changed = true;
        }

        if (existing.ConId == 0 && incoming.ConId != 0)
        {
            existing.ConId = incoming.ConId;
            changed = true;
        }

        if (string.IsNullOrEmpty(existing.InstrumentKey) && !string.IsNullOrEmpty(incoming.InstrumentKey))
        {
            existing.InstrumentKey = incoming.InstrumentKey;
            changed = true;
        }

        if (existing.LocalSymbol.Length == 0 && incoming.LocalSymbol.Length > 0)
        {
            existing.LocalSymbol = incoming.LocalSymbol;
            changed = true;
        }

        // The currency is copied along with the amount so the two stay paired, even when the
        // incoming currency is empty.
        if (incoming.Commission is { } commission && existing.Commission != commission)
        {
            existing.Commission = commission;
            existing.CommissionCurrency = incoming.CommissionCurrency;
            changed = true;
        }

        // Only a present value overwrites; a null never clears a stored one.
        if (incoming.RealizedPnl is { } pnl && existing.RealizedPnl != pnl)
        {
            existing.RealizedPnl = pnl;
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// Where the past-fills pull starts: the start of the newest day holding fills of the accounts,
    /// but never before the lookback window.
    /// </summary>
    /// <param name="fills">The journal's fills by trading day.</param>
    /// <param name="accounts">The accounts the journal is built for.</param>
    /// <param name="now">The server's clock.</param>
    /// <param name="zone">The market clock.</param>
    /// <param name="lookback">The window the broker keeps fills for.</param>
    public static DateTimeOffset GetPastFillsStart(
        this IReadOnlyDictionary<DateOnly, List<FillEntity>> fills,
        IReadOnlyCollection<string> accounts,
        DateTimeOffset now,
        TimeZoneInfo zone,
        TimeSpan lookback)
    {
        DateTimeOffset windowStart = now - lookback;
        // Days whose fills all belong to other accounts are ignored.
        List<DateOnly> days = [.. fills
            .Where(x => x.Value.Exists(y => accounts.Contains(y.Account)))
            .Select(x => x.Key)];
        if (days.Count == 0)
        {
            return windowStart;
        }

        // The newest day is pulled again from its start, so fills later that day are refetched and
        // merged, not missed.
        DateTime journalStart = days.Max().ToDateTime(TimeOnly.MinValue);
        // The offset is the zone's on that date, so the start is midnight market time including
        // daylight saving.
        DateTimeOffset expanded = new(journalStart, zone.GetUtcOffset(journalStart));
        return expanded > windowStart ? expanded : windowStart;
    }

    /// <summary>The 16:00 close of a trading day, in the market clock.</summary>
    public static DateTimeOffset GetSessionClose(this DateOnly day, TimeZoneInfo zone)
    {
        // The zone's offset for that date is applied, so the close is 16:00 market time in summer
        // and winter.
        DateTime close = day.ToDateTime(new TimeOnly(16, 0));
        return new DateTimeOffset(close, zone.GetUtcOffset(close));
    }

    /// <summary>Drops every fill in the trades, returning how many were removed.</summary>
    public static int RemoveTrades(this List<FillEntity> fills, IReadOnlyCollection<string> tradeIds) =>
        tradeIds.Count == 0
            ? 0
            : fills.RemoveAll(x => x.TradeId.Length > 0 && tradeIds.Contains(x.TradeId));

    /// <summary>The trading day before <paramref name="day"/> that holds fills, or null when there is none.</summary>
    public static DateOnly? GetPreviousDay(IEnumerable<DateOnly> days, DateOnly day) =>
        days.Where(x => x < day).Select(x => (DateOnly?)x).Max();

    /// <summary>The trading day after <paramref name="day"/> that holds fills, or null when there is none.</summary>
    public static DateOnly? GetNextDay(IEnumerable<DateOnly> days, DateOnly day) =>
        days.Where(x => x > day).Select(x => (DateOnly?)x).Min();
}
