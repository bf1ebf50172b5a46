using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// Broker-agnostic history surface of the charts window: one-shot OHLCV fetches,
/// live bar streams for the realtime chart, and tick-by-tick data.
/// </summary>
public interface IHistoryClient
{
    /// <summary>
    /// Fetches historical bars ending "now" (or at <paramref name="end"/>, when the
    /// chart is scrolled back). Bars are oldest-first.
    /// </summary>
    /// <param name="useRegularTradingHours">True → only bars within the regular trading hours.</param>
    Task<IReadOnlyList<BarDto>> GetBarsAsync(ContractDto contract, ChartTimeframe timeframe, HistoryDurationDto duration, BarSource source, bool useRegularTradingHours, DateTimeOffset? end = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// A live, oldest-first stream of realtime bars until the token is cancelled.
    /// </summary>
    IAsyncEnumerable<BarDto> SubscribeRealtimeBarsAsync(ContractDto contract, BarSource source, bool useRegularTradingHours, CancellationToken cancellationToken = default);

    /// <summary>
    /// A live, oldest-first stream of bars built for <paramref name="timeframe"/>; a bar still
    /// forming is sent with <see cref="BarDto.IsComplete"/> false and later replaced.
    /// </summary>
    IAsyncEnumerable<BarDto> SubscribeLiveBarsAsync(ContractDto contract, ChartTimeframe timeframe, CancellationToken cancellationToken = default);

    /// <summary>
    /// Tick-by-tick market data (trade prints or quotes) - each callback as a <see cref="TickByTickDto"/>.
    /// </summary>
    IAsyncEnumerable<TickByTickDto> SubscribeTickByTickAsync(ContractDto contract, TickByTickType tickType, CancellationToken cancellationToken = default);

    /// <summary>
    /// Historical ticks before <paramref name="before"/>, returned once the request completes.
    /// </summary>
    Task<IReadOnlyList<TickByTickDto>> GetHistoricalTicksAsync(ContractDto contract, HistoricalTickType tickType, int count, DateTimeOffset before, bool useRegularTradingHours, CancellationToken cancellationToken = default);
}
