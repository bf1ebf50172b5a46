/*
 * Order handling per account: events for fills and order-list changes, open orders fetched or
 * taken from a cached snapshot, validation beside placing and modifying, and exiting, closing or
 * protecting positions and cancelling by order id.
 */
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IOrderManager
{
    event Action<OrderStatusDto> OrderFilled;
    event Action OrdersChanged;
    Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(string account, CancellationToken cancellationToken = default);
    /// <summary>
    /// Synchronous, unlike GetOpenOrdersAsync, and gives the open orders wrapped in a CachedDto.
    /// </summary>
    CachedDto<IReadOnlyList<OpenOrderDto>> GetOpenOrdersSnapshot(string account);
    void ValidateOrder(PlaceOrderRequest request);
    Task<PlacedOrderDto> PlaceOrderAsync(PlaceOrderRequest request, CancellationToken cancellationToken = default);
    Task<PlacedOrderDto> ExitPositionAsync(PositionDto position, CancellationToken cancellationToken = default);
    Task<PlacedOrderDto> ClosePositionAsync(ClosePositionRequest request, CancellationToken cancellationToken = default);
    Task ModifyPositionProtectionAsync(ModifyPositionProtectionRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Returns the reason as a string for the given open order.
    /// </summary>
    string GetModifyBlockReason(OpenOrderDto order);
    void ValidateModifyOrder(ModifyOrderRequest request);
    Task ModifyOrderAsync(ModifyOrderRequest request, CancellationToken cancellationToken = default);
    /// <summary>
    /// Takes only the numeric order id, with no account.
    /// </summary>
    Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default);
}
