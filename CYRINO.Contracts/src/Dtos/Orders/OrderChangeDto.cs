namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>
/// What to change about an order that is working.
/// </summary>
/// <remarks>
/// Every field that is left out keeps what the order has.
/// </remarks>
public class OrderChangeDto
{
	/// <summary>The number of contracts the order is for.</summary>
	public decimal? Quantity { get; init; }

	/// <summary>The limit price of a Limit or Stop Limit order.</summary>
	public decimal? LimitPrice { get; init; }

	/// <summary>The price a Stop or Stop Limit order stops on.</summary>
	public decimal? StopPrice { get; init; }
}
