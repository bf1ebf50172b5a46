using IBKR.Net;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ibkr.DtoMappings.Orders;

/// <summary>The IB string vocabulary (order types, statuses, actions) shared by the DTO mappers, one place.</summary>
public static class IbkrOrderMapping
{
	public const string LimitOrderType = "LMT";

	/// <summary>
	/// These types use AuxPrice as a trigger price. It is a wider set than GetOrderType recognises.
	/// </summary>
	public static readonly IReadOnlySet<string> StopOrderTypes = new HashSet<string>
	{ "STP", "STP LMT", "TRAIL", "TRAIL LIMIT", "MIT", "LIT" };

	/// <summary>
	/// Input is trimmed and upper-cased. Types other than these four map to null instead of
	/// throwing.
	/// </summary>
	public static OrderType? GetOrderType(string ibOrderType) => ibOrderType.Trim().ToUpperInvariant() switch
	{
		"MKT" => OrderType.Market,
		LimitOrderType => OrderType.Limit,
		"STP" => OrderType.Stop,
		"STP LMT" => OrderType.StopLimit,
		_ => null,
	};

	public static string ToIbOrderType(OrderType type) => type switch
	{
		OrderType.Market => "MKT",
		OrderType.Limit => LimitOrderType,
		OrderType.Stop => "STP",
		OrderType.StopLimit => "STP LMT",
		_ => throw new ArgumentOutOfRangeException(nameof(type), type, null),
	};

	/// <summary>
	/// Status text is matched case-sensitively. Any fill on a live order counts as partial, and
	/// unknown text maps to Unknown.
	/// </summary>
	public static OrderStatusKind GetStatusKind(string status, decimal filled) => status switch
	{
		"PendingSubmit" or "ApiPending" => OrderStatusKind.PendingSubmit,
		"PreSubmitted" or "Submitted" => filled > 0 ? OrderStatusKind.PartiallyFilled : OrderStatusKind.Working,
		"PendingCancel" => OrderStatusKind.PendingCancel,
		"ApiCancelled" or "Cancelled" => OrderStatusKind.Cancelled,
		"Filled" => OrderStatusKind.Filled,
		"Inactive" => OrderStatusKind.Rejected,
		_ => OrderStatusKind.Unknown,
	};

	/// <summary>True when the raw action is a buy; false for sells and anything else.</summary>
	public static bool IsBuy(string action) => action.Trim().Equals("BUY", StringComparison.OrdinalIgnoreCase);

	/// <summary>The partial-modify layered over the raw order: unsent fields keep their current value (what changeOrder expects).</summary>
	public static Order ApplyChange(Order order, OrderChangeDto change) => order with
	{
		Quantity = change.Quantity ?? order.Quantity,
		LimitPrice = change.LimitPrice is { } limit ? (double)limit : order.LimitPrice,
		AuxPrice = change.StopPrice is { } aux ? (double)aux : order.AuxPrice,
	};
}
