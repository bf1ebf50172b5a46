namespace CYRINO.Contracts.Dtos.MarketData;

/// <summary>
/// What the quote provider works out from the price and its model, for an option.
/// </summary>
public class OptionComputationDto
{
	/// <summary>The implied volatility.</summary>
	public double? ImpliedVolatility { get; set; }

	/// <summary>The change in the option's price for a unit change of the underlying's, between <c>-1</c> and <c>1</c>.</summary>
	public double? Delta { get; set; }

	/// <summary>The price of the option.</summary>
	public double? OptionPrice { get; set; }

	/// <summary>The present value of the dividends.</summary>
	public double? PresentValueDividend { get; set; }

	/// <summary>The change in <see cref="Delta"/> for a unit change of the underlying's.</summary>
	public double? Gamma { get; set; }

	/// <summary>The change in the option's price for a one percentage point change in its volatility.</summary>
	public double? Vega { get; set; }

	/// <summary>The change in the option's price for one day closer to expiry.</summary>
	public double? Theta { get; set; }

	/// <summary>The underlying's own price at the time.</summary>
	public double? UnderlyingPrice { get; set; }
}
