using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Bars and trading calendar. The three resolution modes are three entry points and nothing more —
/// they share every server-side concern: the count clamp, the historical window cap, the pacing.
/// One method per resolution would have forked the dispatch and let the clamps drift apart.
///
/// Time-period bars split history from realtime because IB honors at most one realtime request per
/// (symbol, bar size) while historical requests are bounded only by the pacing window. Volume and
/// range bars have no realtime form — each new bar completes only when traded volume or price really
/// crosses its threshold — so the completed bars come from history and a quote subscription forms
/// the bar still building. They fork here, in <see cref="SubscribeLiveBarsAsync"/>.
/// </summary>
public interface IChartManager
{
    /// <summary>
    /// Completed bars only — the building bar is excluded by construction, so this stays correct
    /// after it has just closed. On a fresh connection the cache is empty and the call fetches
    /// history first, bounded by a deadline so offline it fails fast instead of hanging on the
    /// broker's own timeout.
    /// </summary>
    Task<ChartBarsDto> GetBarsAsync(Requests.Charts.GetBarsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Non-blocking peek at the bars <see cref="GetBarsAsync"/> last returned for this chart, or
    /// null when the chart has nothing cached under this request. Bars change only at the
    /// signposted moments, so the price stream covers everything in between and this lets the page
    /// paint straight from memory instead of waiting for <see cref="GetBarsAsync"/> to confirm what
    /// it already holds. Starts nothing, waits on nothing.
    /// </summary>
    ChartBarsDto? GetCachedBars(Requests.Charts.GetBarsRequest request);

    /// <summary>
    /// Loads one chunk more history ending at <see cref="Requests.Charts.GetOlderBarsRequest.EndUtc"/>,
    /// for scrolling back past the chart's initial window. The window depends on the resolution.
    /// An empty list means the broker has nothing older.
    /// </summary>
    Task<IReadOnlyList<BarDto>> GetOlderBarsAsync(Requests.Charts.GetOlderBarsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Completed bars whose open time falls in [StartUtc, EndUtc], for the performance metrics over
    /// a chosen range where neither end is the present. It always reaches into history — a range
    /// ending "now" never came from the cache, and a range reaching before it never is in it. An
    /// empty list means the broker supplied nothing for the range. The span must be at least one
    /// bar long; OpEra measures at most a year back, and IB enforces the same limit.
    /// </summary>
    Task<IReadOnlyList<BarDto>> GetBarsBetweenAsync(Requests.Charts.GetBarsBetweenRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The loaded bars in [StartUtc, EndUtc], without touching the broker — for measuring a range
    /// the caller has already met. Empty when nothing is cached for it. The Performance tab uses it
    /// for the order it has just filled, reading the minute the fill falls in rather than asking
    /// the broker for a window that may not hold one yet.
    /// </summary>
    IReadOnlyList<BarDto> GetCachedBarsBetween(Requests.Charts.GetBarsBetweenRequest request);

    /// <summary>
    /// The session's previous close. For a stock that is the close of the last RTH session, which a
    /// chart ending at midnight Eastern does not even cover — the day's bars start at the 04:00 New
    /// York premarket open — so it asks the broker instead, for which reason a connection is
    /// required. Futures answer from their own day-of-trading chart, where yesterday's close and
    /// today's first bar already share a boundary.
    /// </summary>
    Task<ChartPreviousCloseDto> GetPreviousCloseAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// The 20-day average of the daily move as a fraction of the close — the worldwide hero's volume
    /// matrix reads this to grade today's move. A stock reads its own bars, IB already holding it as
    /// the option implied vol; an index reads the ETF tracking it, which is what its options
    /// actually price. Null when there is no history to measure it from.
    /// </summary>
    Task<double?> GetDailyVolatilityAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// The exchange session's open and close in New York time — for a stock, the regular session,
    /// which meets extended hours at the close. The hero's session clock counts down to it.
    /// </summary>
    Task<TradingScheduleDto> GetRegularHoursAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// The exchange's trading sessions in New York time for the week the charts are building,
    /// most recent last, for a chart to draw the break between them. The RTH form drops the
    /// extended hours, which is what a stock's regular-hours shading wants.
    /// </summary>
    Task<TradingScheduleDto> GetTradingHoursAsync(ContractDto contract, bool regularOnly, CancellationToken cancellationToken = default);

    /// <summary>
    /// A contract tile's sparkline — one day of five-minute bars for the last week with the last
    /// three of them aggregated into one, ending on the contract's last pace. One started a few
    /// seconds ago renders from the building bar and subscribes to the price stream rather than
    /// reading history, so a tile that opens afterwards is drawn the instant it appears.
    /// </summary>
    Task<Dtos.Charts.SparklineDto> GetSparklineAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same GetBarsRequest as GetBarsAsync, so one request describes both the history and
    /// its realtime continuation. The caller stops listening by cancelling the token or disposing
    /// the enumeration.
    /// </summary>
    IAsyncEnumerable<BarDto> SubscribeRealtimeBarsAsync(Requests.Charts.GetBarsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Live bars from the historical feed until the chart stops listening — <c>ENDTIME=:00</c>,
    /// restarting always and delayed when no real-time stream is on. Bars and not quotes: the live
    /// bar API has no end time, a quote stream is real-time or error 10189 with no delayed fallback,
    /// and the historical feed has both shapes behind one call.
    ///
    /// The second pass <see cref="SubscribeLivePricesAsync"/> follows is a second IB signal on the
    /// live bar API — the broker updates it on its own schedule, so it cannot carry the building
    /// bar on its own, and it has no completed bar left to finalize. A tick per trade is the
    /// minimum the chart can afford: a day's run of identically-stamped bars (ENDTIME=:00 gives
    /// every minor resolution its same five-second cadence) is accepted, but likelier to upset the
    /// broker than a stream that moves on every tick.
    /// </summary>
    IAsyncEnumerable<BarDto> SubscribeLiveBarsAsync(Requests.Charts.GetBarsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Live bars tick by tick until the chart stops listening — a second signal layered over
    /// <see cref="SubscribeLiveBarsAsync"/>, on which a quote stream already carries the building
    /// bar. Volume and range bars floor their time component out, so five seconds of trading is
    /// flat at the far end of the axis while a time period's bar grows with the clock; the pass
    /// draws elapsed as well as ticks, one real-time bar stream per minor time period, at the
    /// broker's pace.
    /// </summary>
    IAsyncEnumerable<ChartPriceDto> SubscribeLivePricesAsync(Requests.Charts.GetBarsRequest request, ChartLiveUpdateMode mode, CancellationToken cancellationToken = default);
}
