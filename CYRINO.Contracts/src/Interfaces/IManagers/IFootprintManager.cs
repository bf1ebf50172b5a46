using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The footprint's three jobs: the grid step, a completed bar's tape, and the live feed that
/// fills in the building bar. The tape and the live feed agree on one TradeId space, so a live
/// tick that duplicates history has empty book sides and types as Unclassified rather than
/// counting twice; the bar's volume figure is the VolBy unit field on both sides. And the
/// historical pages are the ONLY trade record, so a subscription names what it overlaps and
/// what it delivered (see <see cref="SubscribeTradesAsync"/>).
/// </summary>
public interface IFootprintManager
{
    /// <summary>
    /// The contract's minimum price increment — the footprint's one and only grid step,
    /// end to end: the server's synthetic tape steps at what IB reports here, and the client
    /// grids its live ticks at the same number, never a guess off the price. A connection
    /// answers from the broker's contract details; a recorded tape carries the tick it
    /// recorded the session at, and silence is an honest 0 — the cell shows the
    /// footprint is not available, never a guessed grid.
    /// </summary>
    Task<double> GetTickSizeAsync(Dtos.Contracts.ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tick-by-tick trades for a completed bar's tape — adjacent bars share a boundary
    /// microsecond, so the server pads by one microsecond both sides and the client keeps only
    /// [bar.T, end) for each bar it charges.
    /// </summary>
    Task<IReadOnlyList<Dtos.MarketData.TickByTickDto>> GetTradesAsync(Requests.Charts.GetFootprintTradesRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Trades OpEra has recorded for the contract in [from, to), oldest first, each grouped with
    /// the tick that observed it and per-minor sequence numbers assigned. Read-only and local;
    /// the broker is never asked, so nothing missed while the recorder was offline can appear.
    /// </summary>
    Task<IReadOnlyList<Dtos.Charts.FootprintTapeRangeDto>> GetRecordedTradesAsync(Dtos.Contracts.ContractDto contract, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default);

    /// <summary>
    /// The contract's live trades, classified by the broker's realtime bid/ask sides and each
    /// tick's price sign. One IB subscription per broker overall, so this rides a live chart's
    /// subscription of the same contract when one is open and opens one itself otherwise,
    /// closed again when the last attachment goes.
    /// <paramref name="quotesFailed"/> receives the quote-pass failures.
    /// </summary>
    IAsyncEnumerable<Dtos.Charts.FootprintTradeDto> SubscribeTradesAsync(Dtos.Contracts.ContractDto contract, Action<Exception>? quotesFailed = null, CancellationToken cancellationToken = default);
}
