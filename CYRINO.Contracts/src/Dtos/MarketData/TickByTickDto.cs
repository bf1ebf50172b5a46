using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.MarketData;

/// <summary>
/// One entry of a <a href="https://interactivebrokers.github.io/tws-api/tick_by_tick.html">Tick By Tick</a> of an instrument.
/// </summary>
/// <remarks>
/// Which of the fields are meaningful depends on <see cref="Type"/>.
/// </remarks>
public class TickByTickDto
{
	/// <summary>Whether the trade was unreported.</summary>
	public bool IsUnreported { get; set; }

	/// <summary>Which kind of update this is, which alone says which fields on it are there.</summary>
	public TickByTickType Type { get; set; }

	/// <summary>The ask size.</summary>
	public decimal AskSize { get; set; }

	/// <summary>The size of the print, in the instrument's own units.</summary>
	public decimal Size { get; set; }

	/// <summary>The bid size.</summary>
	public decimal BidSize { get; set; }

	/// <summary>The instant of the entry.</summary>
	public DateTimeOffset Time { get; set; }

	/// <summary>The price of the last trade, in the instrument's own currency.</summary>
	public double Price { get; set; }

	/// <summary>The bid price.</summary>
	public double BidPrice { get; set; }

	/// <summary>The ask price.</summary>
	public double AskPrice { get; set; }
}
