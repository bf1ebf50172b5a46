using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.Options;

/// <summary>
/// One strike of an option chain, with its call and its put.
/// </summary>
public class OptionStrikeDto
{
	/// <summary>The date the contract expires on.</summary>
	public string Expiration { get; set; } = string.Empty;

	/// <summary>The price the option can buy or sell the underlying at.</summary>
	public double Strike { get; set; }

	/// <summary>The right to buy at <see cref="Strike"/>. Null where the chain has none at this strike.</summary>
	public ContractDto? Call { get; set; }

	/// <summary>The right to sell at <see cref="Strike"/>. Null where the chain has none at this strike.</summary>
	public ContractDto? Put { get; set; }
}
