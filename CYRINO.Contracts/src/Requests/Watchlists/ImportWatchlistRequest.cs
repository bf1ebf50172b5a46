using CYRINO.Contracts.Dtos.Watchlists;

namespace CYRINO.Contracts.Requests.Watchlists;

/// <summary>
/// Import rows as a new watchlist. Format names the source; Columns and Items carry
/// the imported rows.
/// </summary>
public class ImportWatchlistRequest
{
    /// <summary>
    /// Format and Name stay null when the caller leaves them out.
    /// </summary>
    public string? Format { get; set; }

    public string? Name { get; set; }

    /// <summary>
    /// Empty arrays by default, so omitted lists read as no columns or rows, never null.
    /// </summary>
    public IReadOnlyList<string> Columns { get; set; } = Array.Empty<string>();

    public IReadOnlyList<WatchlistImportItemDto> Items { get; set; } =
        Array.Empty<WatchlistImportItemDto>();
}

/// <summary>Import ticker symbols into an existing watchlist as new contract rows.</summary>
public class ImportWatchlistSymbolsRequest
{
    /// <summary>
    /// Defaults to empty, so an omitted list imports nothing.
    /// </summary>
    public IReadOnlyList<string> Symbols { get; set; } = Array.Empty<string>();
}
