using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.News;

/// <summary>
/// The contract the broker has turned up for one ticker.
/// </summary>
public class NewsTickerLookupDto
{
	/// <summary>The contract of the ticker, <c>null</c> where there is none.</summary>
	public ContractDto? Contract { get; set; }

	/// <summary>How long the entry is kept.</summary>
	public DateTimeOffset? KeepUntil { get; set; }
}
