/*
 * Carries watchlist import data: each item pairs a contract with an optional pin and column
 * values, and the result holds the built watchlist and the entries not found.
 */
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.Watchlists;

public class WatchlistImportItemDto
{
    public ContractDto Contract { get; set; }
    public int? Pin { get; set; }
    public IReadOnlyDictionary<string, string> Values { get; set; } = new Dictionary<string, string>();
}

public class WatchlistImportResultDto
{
    public WatchlistDto Watchlist { get; set; } = new();
    public IReadOnlyList<string> NotFound { get; set; } = Array.Empty<string>();
}
