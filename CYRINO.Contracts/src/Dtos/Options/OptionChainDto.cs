using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.Options;

/// <summary>
/// The option chain of an underlying.
/// </summary>
public class OptionChainDto
{
	/// <summary>The contract the chain is for.</summary>
	public ContractDto Underlying { get; set; } = new ContractDto();

	/// <summary>The expirations of the chain.</summary>
	public IReadOnlyList<string> Expirations { get; set; } = [];

	/// <summary>
	/// The price of the underlying
	/// </summary>
	public double? UnderlyingPrice { get; set; }

	/// <summary>The strikes of the chain.</summary>
	public IReadOnlyList<OptionStrikeDto> Strikes { get; set; } = [];
}
