namespace CYRINO.Contracts.Dtos.Cache;

// Value from the cache, fresh straight away or kept past its TTL when the refresh failed.
// Error is set only together with a stale value, and names the failure that kept it.
public class CachedDto<T>
{
    public required T Value { get; set; }
    public DateTimeOffset FetchedAt { get; set; }
    /// <summary>
    /// Stale means the TTL has passed; Value is then the last good fetch and Error names the
    /// failure.
    /// </summary>
    public bool IsStale { get; set; }
    public string? Error { get; set; }
}
