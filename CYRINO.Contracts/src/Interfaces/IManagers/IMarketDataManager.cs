using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Periodic IB market-data snapshots for contracts.
///
/// `SubscribeQuotesAsync` streams `QuoteDto`s (bid/ask/last) for one contract until the
/// caller goes away. At most 100 streams run at once — subscribing past that does not
/// queue, it stops producing values, so the page shows its limit instead of hiding the
/// rule — and each stream is
/// a normal IB `reqMktData` line, bounded by the 10-second refresh already in
/// force. Only one stream per contract runs at a time, so subscribing to a
/// contract already being watched joins the existing feed rather than issuing a
/// second `reqMktData` for the same contract. The subscription always carries type
/// 1 real-time quotes when market data is permitted — intraday last-price timing
/// past 15 minutes requires paid real-time subscriptions and may not deliver without
/// them. Delayed data is requested only when the account has no real-time permission
/// for an exchange, in which case every quote reports `IsDelayed`. The managed
/// simulated backend and replay ignore all of this and serve their own fresh data.
/// </summary>
public interface IMarketDataManager
{
    /// <summary>Streams currently held open. Browser/WebView dashboards own observation; MauiApp owns paper trading.</summary>
    int ActiveLines { get; }

    /// <summary>The cap no stream passes: subscribing past it produces no values until one ends.</summary>
    int MaxLines { get; }

    /// <summary>
    /// The tick-by-tick cap, and a ceiling in its own right. The broker won't serve more than five
    /// concurrent tick-by-tick requests — the sixth is rejected outright (10169) — so the cap is
    /// five whenever a broker is connected, never an LTRD tier's higher number. No broker built
    /// from this code ever raised it, and no live backend answers the tier's value anymore.
    /// </summary>
    int MaxTickByTick { get; }

    /// <summary>One-shot snapshots currently computing — at most <see cref="MaxConcurrentSnapshots"/> broker requests at a time.</summary>
    int ActiveSnapshots { get; }

    /// <summary>The snapshot cap: the broker's fixed 50-request concurrent-MWPD limit. Querying 51+ at once kills the entire TCP connection.</summary>
    int MaxConcurrentSnapshots { get; }

    /// <summary>
    /// A snapshot of the open streams. StreamsChanged tells a page when to read it again.
    /// </summary>
    IReadOnlyList<MarketDataStreamDto> GetActiveStreams();
    event Action StreamsChanged;

    /// <summary>
    /// The token comes before extras and owner, so positional callers must pass it to reach them.
    /// An empty owner leaves the stream with no owner name.
    /// </summary>
    IAsyncEnumerable<QuoteDto> SubscribeQuotesAsync(ContractDto contract, CancellationToken cancellationToken = default, QuoteExtras extras = QuoteExtras.None, string owner = "");
    /// <summary>
    /// GetLatestQuote is synchronous and returns null when no line has delivered a quote for the
    /// contract.
    /// </summary>
    QuoteDto? GetLatestQuote(ContractDto contract);
    /// <summary>
    /// A one-shot read that counts against MaxConcurrentSnapshots, not against the stream lines.
    /// </summary>
    Task<QuoteDto?> GetQuoteSnapshotAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a line now, before the first value arrives — <see cref="SubscribeQuotesAsync"/> gets the
    /// same line for whatever one a subscriber reads afterward and releases it with that enumeration,
    /// and everything else calls that, so lines a subscriber would want first must use this instead.
    /// These are reference-counted per contract: a line lives while anything holds it, so callers must
    /// not assume exclusive ownership. Sole owners read <see cref="MarketDataStreamKind.QuoteSubscription"/>
    /// and release the id, but two owners of the same line share it; only the sole owner may release it
    /// when the last acquisition ends. <paramref name="extras"/> says which tick-type-100 extras a backend
    /// subscription asks for when nothing already holds the contract.
    /// </summary>
    long AcquireLine(MarketDataStreamKind kind, ContractDto contract, string owner = "", QuoteExtras extras = QuoteExtras.None);

    /// <summary>Takes back a line <see cref="AcquireLine"/> took, whether or not a subscriber ever consumed it. Unknown ids are ignored.</summary>
    void ReleaseLine(long streamId);

    /// <summary>Streams of raw trade-by-trade or bid_ask ticks, held across ended ones — a cap only this limit makes useful.</summary>
    int ActiveTickByTick { get; }
    /// <summary>
    /// Counts against MaxTickByTick, a separate and much smaller cap than MaxLines.
    /// </summary>
    IAsyncEnumerable<TickByTickDto> SubscribeTickByTickAsync(ContractDto contract, TickByTickType tickType, CancellationToken cancellationToken = default);
}
