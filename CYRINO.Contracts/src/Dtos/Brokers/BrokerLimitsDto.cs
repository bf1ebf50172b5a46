namespace CYRINO.Contracts.Dtos.Brokers;

// Queryable per-connection data-subscription limits reported by the broker host (currently
// Interactive Brokers), so the desktop can flag a watchlist or chart approaching one without
// hardcoding the site's numbers.
public class BrokerLimitsDto
{
    // Simultaneous market-data lines (top quote). 0 when the host could not determine it.
    public int MaxQuoteLines { get; init; }

    // Simultaneous tick-by-tick subscriptions (trades/mid/bidask). 0 when unknown.
    public int MaxTickByTick { get; init; }

    // Rough bound for concurrent snapshot-group requests at once. 0 when unknown.
    public int MaxConcurrentSnapshots { get; init; }

    // Simultaneous market-depth rows per venue (column). 0 when unknown.
    public int MaxDepthSubscriptions { get; init; }

    // Account-wide order/request message pacing ceiling. Reported for display, but not part
    // of the desktop's "approaching a limit" warning.
    public int MaxMessagesPerSecond { get; init; }
}
