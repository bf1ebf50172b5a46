/*
 * A named watchlist column holding its cells, which start as an empty list.
 */
namespace CYRINO.Contracts.Dtos.Watchlists;

public class WatchlistColumnDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<WatchlistCellDto> Cells { get; set; } = [];
}
