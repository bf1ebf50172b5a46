namespace CYRINO.Contracts.Requests.Watchlists;

/// <summary>Create a watchlist, or rename one when Id is set.</summary>
public class SaveWatchlistNameRequest
{
    /// <summary>
    /// Null creates a new watchlist; a value renames that one.
    /// </summary>
    public string? Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
