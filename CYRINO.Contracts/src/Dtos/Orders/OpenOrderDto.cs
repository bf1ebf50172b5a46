using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>An order that is working on the exchange, as TWS reports it.</summary>
/// <remarks>
/// The order is identified by its <see cref="OrderId"/>, the <see cref="ClientId"/> and the
/// <see cref="Account"/>.
/// </remarks>
public class OpenOrderDto
{
	/// <summary>The contract the order is for.</summary>
	public ContractDto Contract { get; set; } = new ContractDto();

	/// <summary>The number of the order.</summary>
	public long OrderId { get; set; }

	/// <summary>The client the order was placed by.</summary>
	public int ClientId { get; set; }

	/// <summary>The permanent id of the order.</summary>
	public long PermId { get; set; }

	/// <summary>Whether the order buys.</summary>
	public bool IsBuy { get; set; }

	/// <summary>The number of contracts the order is for.</summary>
	public decimal Quantity { get; set; }

	/// <summary>The number of contracts of it that are filled so far.</summary>
	public decimal Filled { get; set; }

	/// <summary>
	/// The limit price of a <c>Limit</c> or <c>Stop Limit</c> order.
	/// </summary>
	public double? LimitPrice { get; set; }

	/// <summary>The auxiliary price of the order.</summary>
	public double? AuxPrice { get; set; }

	/// <summary>The type of the order.</summary>
	public OrderType? Type { get; set; }

	/// <summary>
	/// The price a <c>Stop</c> or <c>Stop Limit</c> order stops on.
	/// </summary>
	public double? StopPrice { get; set; }

	/// <summary>The price a stop-loss child order stops on.</summary>
	public double? StopLoss { get; set; }

	/// <summary>The price a take-profit child order takes.</summary>
	public double? TakeProfit { get; set; }

	/// <summary>What the order reports it is.</summary>
	public OrderStatusKind StatusKind { get; set; }

	/// <summary>
	/// The account the order is in.
	/// </summary>
	public string Account { get; set; } = string.Empty;

	/// <summary>The symbol of the order's contract.</summary>
	public string Symbol { get; set; } = string.Empty;

	/// <summary>The security type of the order's contract.</summary>
	public string SecurityType { get; set; } = string.Empty;

	/// <summary>The side of the order, as TWS names it.</summary>
	/// <example><c>BUY</c> or <c>SELL</c>.</example>
	public string Action { get; set; } = string.Empty;

	/// <summary>The type of the order, as TWS names it.</summary>
	/// <example><c>LMT</c>, <c>STP LMT</c> or <c>MIDPX</c>.</example>
	public string OrderType { get; set; } = string.Empty;

	/// <summary>The time in force of the order, as TWS names it.</summary>
	/// <example><c>GTC</c> or <c>DAY</c>.</example>
	public string TimeInForce { get; set; } = string.Empty;

	/// <summary>The status TWS reports for the order.</summary>
	/// <example><c>PreSubmitted</c>, <c>Submitted</c> or <c>Filled</c>.</example>
	public string Status { get; set; } = string.Empty;

	/// <summary>The id of the position the order belongs to.</summary>
	public string PositionId { get; set; } = string.Empty;

	/// <summary>
	/// Whether the order can be cancelled.
	/// </summary>
	public bool CanCancel { get; set; }

	/// <summary>Whether the order can be changed.</summary>
	public bool CanModify { get; set; }
}
