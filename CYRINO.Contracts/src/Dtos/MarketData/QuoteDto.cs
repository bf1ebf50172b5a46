namespace CYRINO.Contracts.Dtos.MarketData;

/// <summary>
/// The current quote of one contract.
/// </summary>
/// <remarks>
/// A field with nothing said about it yet reads as <c>null</c>, which is unknown and is not the same as zero.
/// </remarks>
public class QuoteDto
{
	/// <summary>The bid price.</summary>
	public double? Bid { get; set; }

	/// <summary>The ask price.</summary>
	public double? Ask { get; set; }

	/// <summary>The price of the last trade.</summary>
	public double? Last { get; set; }

	/// <summary>The size of <see cref="Bid"/>, in the instrument's own units.</summary>
	public decimal? BidSize { get; set; }

	/// <summary>The size of <see cref="Ask"/>, in the instrument's own units.</summary>
	public decimal? AskSize { get; set; }

	/// <summary>The size of <see cref="Last"/>, in the instrument's own units.</summary>
	public decimal? LastSize { get; set; }

	/// <summary>Today's volume.</summary>
	public decimal? Volume { get; set; }

	/// <summary>The average volume.</summary>
	public decimal? AverageVolume { get; set; }

	/// <summary>The 52-week low.</summary>
	public double? Week52Low { get; set; }

	/// <summary>The 52-week high.</summary>
	public double? Week52High { get; set; }

	/// <summary>The rate of <see cref="Volume"/>.</summary>
	public double? VolumeRate { get; set; }

	/// <summary>Today's high.</summary>
	public double? High { get; set; }

	/// <summary>Today's low.</summary>
	public double? Low { get; set; }

	/// <summary>Today's open.</summary>
	public double? Open { get; set; }

	/// <summary>The previous close.</summary>
	public double? Close { get; set; }

	/// <summary>When the last trade took place, <c>null</c> until a trade.</summary>
	public DateTimeOffset? LastTime { get; set; }

	/// <summary>
	/// <c>true</c> when the market in it is halted.
	/// </summary>
	public bool IsHalted { get; set; }

	/// <summary>
	/// <c>true</c> when TWS is reporting delayed market data.
	/// </summary>
	public bool IsDelayed { get; set; }

	/// <summary>The implied volatility.</summary>
	public double? ImpliedVolatility { get; set; }

	/// <summary>The greeks of the model.</summary>
	public OptionComputationDto? ModelGreeks { get; set; }

	/// <summary>The open interest of the call, in contracts.</summary>
	public decimal? CallOpenInterest { get; set; }

	/// <summary>The open interest of the put, in contracts.</summary>
	public decimal? PutOpenInterest { get; set; }

	/// <summary>An independent copy of the quote.</summary>
	public QuoteDto Clone() => (QuoteDto)MemberwiseClone();
}
