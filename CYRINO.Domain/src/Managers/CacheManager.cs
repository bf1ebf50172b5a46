/*
 * Wraps the cache repository with the per-type switch from app settings and a clock. Every read
 * goes through Read, which checks the switch. GetOrFetchAsync returns a fresh entry, else fetches,
 * saves and returns the new value, and falls back on the old entry when the fetch fails.
 */
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// The client-side cache over the file cache repository. A type switched off in the settings
/// passes through: reads find nothing and saves store nothing.
/// </summary>
public class CacheManager(
    ICacheRepository cacheRepository,
    ISettingsManager settingsManager,
    TimeProvider timeProvider,
    ILogger<CacheManager> logger) : ICacheManager
{
    /// <summary>
    /// Reads app settings on every call, so a settings change applies to the next read or save.
    /// </summary>
    public bool IsEnabled(CacheType type) => CacheHelpers.IsEnabled(settingsManager.GetAppSettings(), type);

    public CachedDto<T>? Get<T>(CacheType type, string key) => Read<T>(type, key, false);

    /// <summary>The stored entry, marked stale: the caller falls back on it.</summary>
    public CachedDto<T>? GetStale<T>(CacheType type, string key) => Read<T>(type, key, true);

    public void Save<T>(CacheType type, string key, T value)
    {
        if (IsEnabled(type))
            cacheRepository.Save(type, new CacheEntryEntity<T> { Key = key, FetchedAt = timeProvider.GetUtcNow(), Value = value });
    }

    /// <summary>
    /// Not gated by the switch, so an entry of a disabled type can still be removed.
    /// </summary>
    public void Remove(CacheType type, string key) => cacheRepository.Remove(type, key);

    public async Task<CachedDto<T>> GetOrFetchAsync<T>(CacheType type, string key, TimeSpan ttl, Func<CancellationToken, Task<T>> fetch,
        CancellationToken cancellationToken = default, Func<T, bool>? canCache = null)
    {
        var cached = Get<T>(type, key);
        // Example: with a 5-minute TTL, an entry fetched 3 minutes ago is returned as is; an entry
        // fetched 6 minutes ago, or no entry, leads to a fetch.
        if (cached != null && timeProvider.GetUtcNow() - cached.FetchedAt < ttl)
            return cached;

        try
        {
            var value = await fetch(cancellationToken);
            // A null canCache caches every value; a value that canCache rejects is returned but
            // not stored.
            if (canCache == null || canCache(value))
                Save(type, key, value);
            return new CachedDto<T> { Value = value, FetchedAt = timeProvider.GetUtcNow() };
        }
        catch (Exception exception) when (exception is not OperationCanceledException && cached != null)
        {
            // The refresh failed: the last good value is kept past its TTL, marked stale.
            logger.LogCaught(exception, LogLevel.Warning);
            // Reached only with a cached entry and an error other than cancellation; with no
            // entry, including for a disabled type, the exception propagates.
            cached.IsStale = true;
            cached.Error = exception.Message;
            return cached;
        }
    }

    public long GetSizeBytes() => cacheRepository.GetSizeBytes();

    public void Clear() => cacheRepository.Clear();

    /// <summary>
    /// Example: a 200 MB limit trims to 209,715,200 bytes; 1024L makes the product a long.
    /// </summary>
    public void EnforceSizeLimit() => cacheRepository.Trim(settingsManager.GetAppSettings().CacheMaxSizeMb * 1024L * 1024L);

    public void RunStartupMaintenance()
    {
        // Legacy data is removed first, so the size limit counts only what remains.
        cacheRepository.RemoveLegacyData();
        EnforceSizeLimit();
    }

    private CachedDto<T>? Read<T>(CacheType type, string key, bool isStale)
    {
        if (!IsEnabled(type))
            return null;
        var entry = cacheRepository.Get<T>(type, key);
        return entry == null ? null : new CachedDto<T> { Value = entry.Value!, FetchedAt = entry.FetchedAt, IsStale = isStale };
    }
}
