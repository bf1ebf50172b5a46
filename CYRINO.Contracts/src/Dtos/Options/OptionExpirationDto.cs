namespace CYRINO.Contracts.Dtos.Options;

/// <summary>
/// One expiration of an option chain.
/// </summary>
public class OptionExpirationDto
{
	/// <summary>The date the options expire on.</summary>
	/// <example>20220617.</example>
	public string Expiration { get; set; } = string.Empty;

	/// <summary>
	/// The trading class this date belongs to.
	/// </summary>
	public string TradingClass { get; set; } = string.Empty;
}
