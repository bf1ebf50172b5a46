using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>
/// A trader's order, as an indicator or a strategy asks to have it placed.
/// </summary>
public class OrderDto
{
	/// <summary>
	/// The account the order is placed in.
	/// </summary>
	public string Account { get; set; } = string.Empty;

	/// <summary>Whether the order buys or sells.</summary>
	public OrderAction Action { get; set; }

	/// <summary>The kind of order it is.</summary>
	public OrderType OrderType { get; set; }

	/// <summary>The number of contracts the order is for.</summary>
	public decimal Quantity { get; set; }

	/// <summary>
	/// The notional amount of a Cash Quantity order, in the contract's currency.
	/// </summary>
	public decimal? CashQuantity { get; set; }

	/// <summary>The limit price of a Limit or Stop Limit order.</summary>
	public decimal? LimitPrice { get; set; }

	/// <summary>
	/// The price a Stop or Stop Limit order stops on.
	/// </summary>
	public decimal? StopPrice { get; set; }

	/// <summary>The price of a stop-loss order attached to the order.</summary>
	public decimal? StopLoss { get; set; }

	/// <summary>The price of a take-profit order attached to the order.</summary>
	public decimal? TakeProfit { get; set; }

	/// <summary>Whether the stop-loss trails the price.</summary>
	public bool TrailingStopLoss { get; set; }

	/// <summary>How long the order is good for.</summary>
	public TimeInForce TimeInForce { get; set; }

	/// <summary>The day the order is to be taken off at, for a Good Till Date order.</summary>
	public DateTimeOffset? ExpiresAt { get; set; }

	/// <summary>
	/// Whether the order may fill outside Regular Trading Hours.
	/// </summary>
	public bool OutsideRegularHours { get; set; }
}
