/*
 * Contract for typed cache entries by type and key: get, save, remove, size in bytes, trim to a
 * byte limit, clear, and legacy cleanup.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ICacheRepository
{
    CacheEntryEntity<T>? Get<T>(CacheType type, string key);
    void Save<T>(CacheType type, CacheEntryEntity<T> entry);
    void Remove(CacheType type, string key);
    long GetSizeBytes();
    void Trim(long maxBytes);
    void Clear();
    void RemoveLegacyData();
}
