using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.Watchlists;

/// <summary>
/// Set a watchlist cell, creating the row from Contract when it has none yet. A null or
/// blank Value clears the cell. Contract is the column's contract; columns without one take
/// it from the row.
/// </summary>
public class SetWatchlistCellRequest
{
    public string WatchlistId { get; set; } = string.Empty;

    public string ColumnId { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to a fresh ContractDto, so an omitted contract is never null.
    /// </summary>
    public ContractDto Contract { get; set; } = new();

    /// <summary>
    /// Null or whitespace clears the cell instead of storing text.
    /// </summary>
    public string? Value { get; set; }
}
