/*
 * Declares the position and order operations that IIbkrApiClient and ICtraderApiClient both
 * inherit. It mixes one-shot reads, async streams of position and P&L updates, and calls that
 * place, change, close or cancel orders.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>Broker-agnostic trading surface: positions, orders and executions.</summary>
public interface ITradingClient
{
    Task<IReadOnlyList<PositionDto>> GetPositionsAsync(CancellationToken cancellationToken = default);

    IAsyncEnumerable<PositionDto> SubscribePositionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Streams P&amp;L for a single position, taken from GetPositionsAsync or
    /// SubscribePositionsAsync.
    /// </summary>
    IAsyncEnumerable<PositionPnlDto> SubscribePositionPnlAsync(PositionDto position, CancellationToken cancellationToken = default);

    Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(CancellationToken cancellationToken = default);

    Task<IReadOnlyList<ExecutionDto>> GetExecutionsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Executions in the from–to range; GetExecutionsAsync takes no range.
    /// </summary>
    Task<IReadOnlyList<ExecutionDto>> GetPastExecutionsAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default);

    Task<PlacedOrderDto> PlaceOrderAsync(ContractDto contract, OrderDto order, CancellationToken cancellationToken = default);

    /// <summary>True when <paramref name="order"/> was placed by this application.</summary>
    bool IsOwnOrder(OpenOrderDto order);

    /// <summary>Closes the position, or only <paramref name="quantity"/> of it when given.</summary>
    Task<PlacedOrderDto> ClosePositionAsync(PositionDto position, decimal? quantity = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// Sets stop-loss and take-profit on an existing position, not on an open order.
    /// </summary>
    Task ModifyPositionProtectionAsync(PositionDto position, decimal? stopLoss, decimal? takeProfit, CancellationToken cancellationToken = default);

    /// <summary>
    /// Applies the change to an order as returned by GetOpenOrdersAsync.
    /// </summary>
    Task ModifyOrderAsync(OpenOrderDto order, OrderChangeDto change, CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes only the numeric order id, unlike ModifyOrderAsync, which takes the full OpenOrderDto.
    /// </summary>
    Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default);
}
