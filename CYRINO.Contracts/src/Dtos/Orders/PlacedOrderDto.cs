namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>
/// The id an order was placed under, and how it is going from there.
/// </summary>
public class PlacedOrderDto
{
	/// <summary>The id of the order.</summary>
	public long OrderId { get; init; }

	/// <summary>The updates of the order's status.</summary>
	public required IAsyncEnumerable<OrderStatusDto> Statuses { get; init; }
}
