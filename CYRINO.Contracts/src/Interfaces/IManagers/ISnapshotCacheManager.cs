/*
 * Contract for a typed cache keyed by CacheType and a string key: save, flush one or all, and a
 * stale read that can return null.
 */
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ISnapshotCacheManager
{
    void Save<T>(CacheType type, string key, T value);
    void Flush(CacheType type, string key);
    void FlushAll();
    CachedDto<T>? GetStale<T>(CacheType type, string key);
}
