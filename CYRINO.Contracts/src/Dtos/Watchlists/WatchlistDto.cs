/*
 * A watchlist's id and name with a Count, without its columns.
 */
namespace CYRINO.Contracts.Dtos.Watchlists;

public class WatchlistDto
{
    public string Id { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public int Count { get; set; }
}
