using DrabeTia.Exceptions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Background last-known snapshot cache: Saves write through to the encrypted <see cref="ICacheManager" />
/// JSON file once the snapshot save interval after the first pending save has elapsed, so volatile
/// per-tick metrics don't cause a disk write per tick. Reads stay synchronous via the inner cache manager.
/// </summary>
/// <param name="cacheManager">The encrypted JSON cache manager (actual persistence).</param>
/// <param name="timeProvider">The system time provider.</param>
/// <param name="logger">The logger.</param>
/// <seealso cref="ISnapshotCacheManager" />
/// <seealso cref="IDisposable" />
public class SnapshotCacheManager(
    ICacheManager cacheManager,
    TimeProvider timeProvider,
    ILogger<SnapshotCacheManager> logger) : ISnapshotCacheManager, IDisposable
{
    #region Fields
    private readonly Lock _lock = new();
    private readonly Lock _writeLock = new();
    /// <summary>
    /// At most one pending write and one timer per (type, key); a later save replaces the value but
    /// keeps the first timer, so the write happens one interval after the first pending save, not
    /// the last.
    /// </summary>
    private readonly Dictionary<(CacheType type, string key), (Action Write, ITimer Timer)> _pending = [];
    #endregion

    #region Methods
    /// <inheritdoc />
    public void Save<T>(CacheType type, string key, T value)
    {
        (CacheType type, string key) id = (type, key);

        using (_lock.EnterScope())
        {
            if (_pending.TryGetValue(id, out (Action Write, ITimer Timer) existing))
            {
                // Only the newest value is written; earlier unsaved values for the same id are
                // dropped.
                _pending[id] = (() => cacheManager.Save(type, key, value), existing.Timer);
                return;
            }

            ITimer timer = timeProvider.CreateTimer(_ => WritePending(id), null,
                CacheConstants.SnapshotSaveInterval, Timeout.InfiniteTimeSpan);
            _pending[id] = (() => cacheManager.Save(type, key, value), timer);
        }
    }

    /// <inheritdoc />
    public void Flush(CacheType type, string key)
    {
        ITimer? timer;

        using (_lock.EnterScope())
        {
            timer = _pending.TryGetValue((type, key), out (Action Write, ITimer Timer) pending) ? pending.Timer : null;
        }

        try
        {
            // Firing the existing timer now runs the write on a timer thread, so Flush returns
            // without waiting for the write.
            timer?.Change(TimeSpan.Zero, Timeout.InfiniteTimeSpan);
        }
        catch (ObjectDisposedException)
        {
            // The timer is already disposed; the pending value was written or discarded.
        }
    }

    /// <inheritdoc />
    public void FlushAll()
    {
        List<(CacheType type, string key)> ids;

        using (_lock.EnterScope())
        {
            // Keys are copied under the lock so WritePending can remove entries while this loop
            // runs.
            ids = [.. _pending.Keys];
        }

        foreach ((CacheType type, string key) in ids)
        {
            WritePending((type, key));
        }
    }

    /// <inheritdoc />
    public CachedDto<T>? GetStale<T>(CacheType type, string key)
    {
        return cacheManager.GetStale<T>(type, key);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Discard pending debounced saves — disposal means the app is exiting; the disk file keeps the
        // last flushed/expired snapshot.
        using (_lock.EnterScope())
        {
            foreach ((Action _, ITimer timer) in _pending.Values)
            {
                // Disposing the timers without writing drops any unsaved values.
                timer.Dispose();
            }

            _pending.Clear();
        }

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Write the pending value for an id (if still pending) through to the encrypted file.
    /// </summary>
    /// <param name="id">The type and key.</param>
    private void WritePending((CacheType type, string key) id)
    {
        // Serialises writes, so a timer callback and FlushAll never write concurrently; the
        // pending entry is taken under the inner lock so each value is written at most once.
        using (_writeLock.EnterScope())
        {
            Action write;

            using (_lock.EnterScope())
            {
                if (!_pending.Remove(id, out (Action Write, ITimer Timer) pending))
                {
                    return;
                }

                // Removing and disposing here stops a later fire, or a flush, from writing the
                // same entry again.
                pending.Timer.Dispose();
                write = pending.Write;
            }

            try
            {
                write();
            }
            catch (Exception ex)
            {
                // A failed write is logged and not retried; the value is lost until the next save.
                logger.LogCaught(ex, LogLevel.Warning);
            }
        }
    }
    #endregion
}
