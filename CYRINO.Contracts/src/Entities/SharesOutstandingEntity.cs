/*
 * Stores a shares-outstanding lookup: an optional count and as-of date, the fetch time and the
 * lookup version.
 */
namespace CYRINO.Contracts.Entities;

public class SharesOutstandingEntity
{
    public long? Shares { get; set; }
    public DateOnly? AsOf { get; set; }
    public DateTimeOffset FetchedAt { get; set; }
    public int LookupVersion { get; set; }
}
