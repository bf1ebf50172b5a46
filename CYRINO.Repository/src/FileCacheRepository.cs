/*
 * Keeps cached entries as JSON files below a root directory, with one subfolder per cache type and
 * one file per key. Each file's write time is set to when its entry was fetched. A single lock
 * covers every operation except legacy cleanup. The total size of all JSON files under the root is
 * cached in _sizeBytes. Save adjusts it by the size change, while removals, trims, clears and
 * failed saves reset it to null, so the next size query rescans the disk.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories;

/// <summary>
/// Caches one JSON document per cache key, grouped into a folder per cache type. A lock guards
/// reads and writes.
/// </summary>
public class FileCacheRepository : ICacheRepository
{
    private readonly string? _directory;
    private readonly ILogger<FileCacheRepository>? _logger;
    private readonly Lock _lock = new();
    /// <summary>
    /// Null means the total is unknown and must be recomputed by listing files.
    /// </summary>
    private long? _sizeBytes;

    public FileCacheRepository(string directory, ILogger<FileCacheRepository>? logger = null)
    {
        _directory = directory;
        _logger = logger;
    }

    /// <summary>Uses the per-user cache directory.</summary>
    public FileCacheRepository(ILogger<FileCacheRepository>? logger)
        : this(AppPathHelpers.GetCacheDirectory(), logger)
    {
    }

    public CacheEntryEntity<T>? Get<T>(CacheType type, string key)
    {
        var path = GetPath(type, key);
        using Lock.Scope _ = _lock.EnterScope();

        try
        {
            if (!File.Exists(path))
            {
                return null;
            }

            var entry = JsonSerializer.Deserialize<CacheEntryEntity<T>>(File.ReadAllText(path));
            // An entry whose stored key differs from the requested key is treated as a miss, as is
            // a file holding JSON null.
            return entry?.Key == key ? entry : null;
        }
        catch (Exception ex) when (ex is JsonException or IOException or NotSupportedException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);
            return null;
        }
    }

    public void Save<T>(CacheType type, CacheEntryEntity<T> entry)
    {
        var path = GetPath(type, entry.Key);

        using Lock.Scope _ = _lock.EnterScope();

        try
        {
            // Size before overwriting, or 0 for a new file, so the cached total can be updated by
            // the difference.
            var oldLength = File.Exists(path) ? new FileInfo(path).Length : 0;

            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, JsonSerializer.Serialize(entry));

            // The file time tracks when the entry was fetched.
            File.SetLastWriteTimeUtc(path, entry.FetchedAt.UtcDateTime);

            // Example: a known total of 1000 bytes, an old file of 200 and a new one of 350 give
            // 1150. An unknown total stays unknown.
            _sizeBytes = _sizeBytes == null ? null : _sizeBytes + new FileInfo(path).Length - oldLength;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);
            _sizeBytes = null;
        }
    }

    public void Remove(CacheType type, string key)
    {
        var path = GetPath(type, key);

        using Lock.Scope _ = _lock.EnterScope();
        if (File.Exists(path))
        {
            TryDelete(path);
            // The total is reset instead of reduced, since TryDelete may fail without throwing and
            // leave the file in place.
            _sizeBytes = null;
        }
    }

    public long GetSizeBytes()
    {
        using Lock.Scope _ = _lock.EnterScope();
        return _sizeBytes ??= ListFiles().Sum(x => x.SizeBytes);
    }

    public void Trim(long maxBytes)
    {
        using Lock.Scope _ = _lock.EnterScope();

        // Trimming is skipped when the total, computed here if unknown, is already within the
        // limit.
        if ((_sizeBytes ??= ListFiles().Sum(x => x.SizeBytes)) <= maxBytes)
        {
            return;
        }

        // CacheHelpers.SelectEvictions decides which files to delete, working from the current
        // listing, which carries each file's size and write time.
        foreach (var file in CacheHelpers.SelectEvictions(ListFiles(), maxBytes))
        {
            TryDelete(file.Path);
        }

        // Any delete may have failed, so the total is rescanned on next use.
        _sizeBytes = null;
    }

    public void Clear()
    {
        using Lock.Scope _ = _lock.EnterScope();

        foreach (var file in ListFiles())
        {
            TryDelete(file.Path);
        }

        _sizeBytes = null;
    }

    public void RemoveLegacyData()
    {
        // Runs without taking the lock. Failures are logged and otherwise ignored.
        var legacyDirectory = AppPathHelpers.GetLegacyBarCacheDirectory();

        try
        {
            if (Directory.Exists(legacyDirectory))
            {
                Directory.Delete(legacyDirectory, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);
        }
    }

    private string GetPath(CacheType type, string key)
    {
        return Path.Combine(_directory!, type.ToString(), CacheHelpers.GetFileName(key));
    }

    private List<CacheFileDto> ListFiles()
    {
        if (!Directory.Exists(_directory))
        {
            return [];
        }

        var files = new List<CacheFileDto>();

        // Counts every .json file in every subfolder, whatever wrote it. A file that vanishes or
        // cannot be read while listing is logged and skipped.
        foreach (var path in Directory.EnumerateFiles(_directory, "*.json", SearchOption.AllDirectories))
        {
            try
            {
                var info = new FileInfo(path);
                files.Add(new CacheFileDto
                {
                    Path = path,
                    SizeBytes = info.Length,
                    WrittenAt = info.LastWriteTimeUtc
                });
            }
            catch (IOException ex)
            {
                _logger?.LogCaught(ex, LogLevel.Debug);
            }
        }

        return files;
    }

    private void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _logger?.LogCaught(ex, LogLevel.Debug);
        }
    }
}
