/*
 * Shape of a watchlist file with a format tag and a version. None of its strings or lists has a
 * default, so a field missing from the JSON stays null.
 */
namespace CYRINO.Contracts.Entities;

public class WatchlistFileEntity
{
    public string Format { get; set; }
    public int Version { get; set; }
    public string Name { get; set; }
    public List<string> Columns { get; set; }
    public List<WatchlistFileItemEntity> Items { get; set; }
}

public class WatchlistFileItemEntity
{
    public ContractEntity Contract { get; set; }
    public int? Pin { get; set; }
    public Dictionary<string, string> Values { get; set; }
}
