namespace CYRINO.Contracts.Dtos.Options;

/// <summary>
/// The parameters of an option chain on one exchange.
/// </summary>
public class OptionChainParametersDto
{
	/// <summary>The exchange these are the chain of.</summary>
	public string Exchange { get; set; } = string.Empty;

	/// <summary>The trading class these are the chain of.</summary>
	public string TradingClass { get; set; } = string.Empty;

	/// <summary>How many shares one contract is for.</summary>
	public string Multiplier { get; set; } = string.Empty;

	/// <summary>The expirations of the chain.</summary>
	public IReadOnlyList<string> Expirations { get; set; } = [];

	/// <summary>The strikes of the chain.</summary>
	public IReadOnlyList<double> Strikes { get; set; } = [];
}
