using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The client-side cache: entries keyed by (<see cref="CacheType"/>, key), each type enabled or
/// disabled in the user settings. A type that is off passes straight through:
/// no lookups, no stores.
/// </summary>
public interface ICacheManager
{
    /// <summary>
    /// False when the type is off in the user settings; all other calls then pass through.
    /// </summary>
    bool IsEnabled(CacheType type);
    /// <summary>
    /// Reads an entry within its normal max age.
    /// </summary>
    CachedDto<T> Get<T>(CacheType type, string key);
    /// <summary>
    /// <see cref="Get{T}"/> that may also return an entry past its normal max age.
    /// </summary>
    CachedDto<T> GetStale<T>(CacheType type, string key);
    /// <summary>
    /// Stores the value under the key, replacing any earlier entry of that type and key.
    /// </summary>
    void Save<T>(CacheType type, string key, T value);
    /// <summary>
    /// Deletes one entry.
    /// </summary>
    void Remove(CacheType type, string key);
    /// <summary>
    /// Returns the cached entry while younger than ttl, else runs fetch and stores the result,
    /// unless canCache rejects it.
    /// </summary>
    Task<CachedDto<T>> GetOrFetchAsync<T>(CacheType type, string key, TimeSpan ttl, Func<CancellationToken, Task<T>> fetch, CancellationToken cancellationToken = default, Func<T, bool>? canCache = null);

    /// <summary>Total bytes the cache currently occupies.</summary>
    long GetSizeBytes();

    /// <summary>Removes every cache entry (all types).</summary>
    void Clear();

    /// <summary>
    /// Deletes the least recently stored entries until the cache is within its size limit.
    /// </summary>
    void EnforceSizeLimit();

    /// <summary>
    /// Startup maintenance of the cache store.
    /// </summary>
    void RunStartupMaintenance();
}
