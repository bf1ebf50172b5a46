namespace CYRINO.Contracts.Dtos.MarketDepth;

/// <summary>
/// One posted price in one side's book.
/// </summary>
public class OrderBookLevelDto
{
	/// <summary>The price of the level.</summary>
	public double Price { get; set; }

	/// <summary>The size posted at this price, in the instrument's units.</summary>
	public decimal Size { get; set; }

	/// <summary>The market maker that posted it.</summary>
	/// <example><c>NSDQ</c> or <c>ISLAND</c>.</example>
	public string? MarketMaker { get; set; }
}
