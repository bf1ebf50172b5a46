using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.MarketData;

/// <summary>One change to the quote of an instrument, as it arrived and not yet put into the quote.</summary>
public class MarketDataTickDto
{
	/// <summary>Which field of the quote the tick is for.</summary>
	public QuoteField Field { get; set; }

	/// <summary>
	/// <c>true</c> when the figure is delayed.
	/// </summary>
	public bool IsDelayed { get; set; }

	/// <summary>The price, in the instrument's own currency, <c>null</c> when the tick carries none.</summary>
	public double? Price { get; set; }

	/// <summary>The size, in the instrument's units, <c>null</c> when the tick carries none.</summary>
	public decimal? Size { get; set; }

	/// <summary>A value that is neither a price nor a size.</summary>
	/// <example>The open interest, which is a count rather than a price.</example>
	public double? Value { get; set; }

	/// <summary>The time the tick carries, <c>null</c> when it carries none.</summary>
	public DateTimeOffset? Time { get; set; }

	/// <summary>The option computation the tick carries, <c>null</c> when it carries none.</summary>
	public OptionComputationDto? Option { get; set; }
}
