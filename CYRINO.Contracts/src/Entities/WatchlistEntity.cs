/*
 * One watchlist. Each new instance gets a fresh Guid id in "N" format (32 hex digits, no hyphens),
 * and its items, pins and columns start empty.
 */
namespace CYRINO.Contracts.Entities;

public class WatchlistEntity
{
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public List<ContractEntity> Items { get; set; } = [];
    public List<WatchlistPinEntity> Pinned { get; set; } = [];
    public List<WatchlistColumnEntity> Columns { get; set; } = [];
}
