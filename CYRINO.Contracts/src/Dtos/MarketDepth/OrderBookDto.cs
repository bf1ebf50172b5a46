namespace CYRINO.Contracts.Dtos.MarketDepth;

/// <summary>
/// The book of one instrument as the traders have posted it.
/// </summary>
public class OrderBookDto
{
	/// <summary>The bids.</summary>
	public IReadOnlyList<OrderBookLevelDto> Bids { get; set; } = [];

	/// <summary>The asks.</summary>
	public IReadOnlyList<OrderBookLevelDto> Asks { get; set; } = [];

	/// <summary>True when the book is the combined book of every venue, rather than the depth of one exchange's own book.</summary>
	public bool IsSmartDepth { get; set; }
}
