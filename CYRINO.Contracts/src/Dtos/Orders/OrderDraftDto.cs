using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>
/// What a trader has typed into the Order Form, not yet turned into an order.
/// </summary>
public class OrderDraftDto
{
	/// <summary>The account the order is placed in.</summary>
	public string Account { get; init; } = string.Empty;

	/// <summary>The contract the order is for.</summary>
	public ContractDto Contract { get; init; } = new ContractDto();

	/// <summary>Whether the order buys or sells.</summary>
	public OrderAction Action { get; init; }

	/// <summary>The number of contracts the order is for.</summary>
	public decimal Quantity { get; init; }

	/// <summary>The kind of order an order is, blank when it is not chosen yet.</summary>
	public OrderType? OrderType { get; init; }

	/// <summary>The limit price of a Limit or Stop Limit order.</summary>
	public decimal? LimitPrice { get; init; }

	/// <summary>
	/// The price a Stop or Stop Limit order stops on.
	/// </summary>
	public decimal? StopPrice { get; init; }

	/// <summary>The position an order closes, set where a Close is what is being placed.</summary>
	public PositionDto? ClosePosition { get; init; }

	/// <summary>
	/// What the order is for.
	/// </summary>
	/// <example>The strategy that is sending it.</example>
	public string? Note { get; init; }
}
