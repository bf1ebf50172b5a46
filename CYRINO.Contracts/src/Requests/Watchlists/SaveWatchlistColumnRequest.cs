namespace CYRINO.Contracts.Requests.Watchlists;

/// <summary>Create a column on a watchlist, or rename one when ColumnId is set.</summary>
public class SaveWatchlistColumnRequest
{
    public string WatchlistId { get; set; } = string.Empty;

    /// <summary>
    /// Null creates a new column; a value names the column to rename.
    /// </summary>
    public string? ColumnId { get; set; }

    public string Name { get; set; } = string.Empty;
}
