using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Orders;

/// <summary>How an order is doing, as TWS reports it.</summary>
public class OrderStatusDto
{
	/// <summary>The id of the order.</summary>
	public long OrderId { get; set; }

	/// <summary>The status as TWS names it.</summary>
	/// <example>
	/// <c>PreSubmitted</c>, <c>ApiPending</c> or <c>Submitted</c> for a working order,
	/// <c>Filled</c> for a finished one,
	/// <c>PendingCancel</c>, <c>Cancelled</c> or <c>ApiCancelled</c> for a cancelled one.
	/// </example>
	public string Status { get; set; } = string.Empty;

	/// <summary>
	/// Why the order is held, where TWS says.
	/// </summary>
	public string WhyHeld { get; set; } = string.Empty;

	/// <summary>What the status means.</summary>
	public OrderStatusKind Kind { get; set; }

	/// <summary>How many contracts of it are filled so far.</summary>
	public decimal Filled { get; set; }

	/// <summary>How many contracts of it are still to fill.</summary>
	public decimal Remaining { get; set; }

	/// <summary>The average price of what is filled so far.</summary>
	public double AverageFillPrice { get; set; }

	/// <summary>The price of the last fill.</summary>
	public double LastFillPrice { get; set; }

	/// <summary>
	/// Whether the order is not going to change any more, so whether this is the last update of it.
	/// </summary>
	public bool IsDone { get; set; }
}
