using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.MarketDepth;

/// <summary>
/// One move to the order book.
/// </summary>
public class MarketDepthUpdateDto
{
	/// <summary>The place in the side's order book the move is for, 0 being the best place.</summary>
	public int Position { get; set; }

	/// <summary>What the move does to the place.</summary>
	public MarketDepthOperation Operation { get; set; }

	/// <summary>The side of the book.</summary>
	public MarketDepthSide Side { get; set; }

	/// <summary>The price of the place.</summary>
	public double Price { get; set; }

	/// <summary>The size posted at it, in the instrument's units.</summary>
	public decimal Size { get; set; }

	/// <summary>The market maker that posted it, <c>null</c> where there is none.</summary>
	public string? MarketMaker { get; set; }

	/// <summary>True when the move is to the combined book of every venue.</summary>
	public bool IsSmartDepth { get; set; }
}
