/*
 * A stored watchlist column with its cells.
 */
namespace CYRINO.Contracts.Entities;

public class WatchlistColumnEntity
{
    /// <summary>
    /// Each new column gets a fresh 32-hex-digit id unless one is assigned.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString("N");
    public string Name { get; set; } = string.Empty;
    public List<WatchlistCellEntity> Cells { get; set; } = [];
}
