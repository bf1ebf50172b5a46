using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.MarketData;

/// <summary>
/// One live market data subscription, and who asked for it.
/// </summary>
public class MarketDataStreamDto
{
	/// <summary>The contract being quoted.</summary>
	public ContractDto Contract { get; init; } = new ContractDto();

	/// <summary>The reqId the subscription is keyed on in TWS.</summary>
	public long Id { get; init; }

	/// <summary>The kind of the subscription.</summary>
	public MarketDataStreamKind Kind { get; init; }

	/// <summary>When the subscription was asked for.</summary>
	public DateTimeOffset OpenedAt { get; init; }

	/// <summary>The extra fields asked for on top of the ones every stream has.</summary>
	public QuoteExtras Extras { get; init; }

	/// <summary>What asked for it.</summary>
	public string Owner { get; init; } = string.Empty;

	/// <summary>
	/// Every subscriber there still is.
	/// </summary>
	public IReadOnlyList<string> Owners { get; init; } = [];

	/// <summary>How many subscribers there still are.</summary>
	public int Subscribers { get; init; } = 1;
}
