/*
 * Reads and writes application settings as indented JSON and keeps one cached copy for Read. Read
 * reloads the cache whenever the file's last-write time or length differs from the stamp taken at
 * the previous load, so edits made outside this instance are picked up. Get loads a fresh object
 * on every call, and Save clears the cache so the next Read reloads. A missing file yields
 * first-run settings, while malformed JSON yields plain defaults. All access is under one lock.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class SettingsRepository : ISettingsRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;
    private readonly ILogger<SettingsRepository> _logger;
    private readonly Lock _lock = new();

    /// <summary>
    /// Cached instance passed to every Read callback until the next reload.
    /// </summary>
    private SettingsEntity? _shared;
    /// <summary>
    /// A null stamp means the file did not exist when it was taken.
    /// </summary>
    private (DateTime Modified, long Length)? _sharedStamp;

    public SettingsRepository(ILogger<SettingsRepository> logger)
        : this(AppPathHelpers.GetSettingsFilePath(), logger)
    {
    }

    public SettingsRepository(string filePath, ILogger<SettingsRepository> logger)
    {
        _filePath = filePath;
        _logger = logger;
    }

    public SettingsEntity Get()
    {
        lock (_lock)
        {
            return Load();
        }
    }

    /// <inheritdoc />
    public T Read<T>(Func<SettingsEntity, T> read)
    {
        lock (_lock)
        {
            (DateTime Modified, long Length)? stamp = GetStamp();
            // When the file stays missing, both stamps are null and compare equal, so the cached
            // first-run settings are reused rather than rebuilt on each call.
            if (_shared is null || stamp != _sharedStamp)
            {
                _shared = Load();
                _sharedStamp = stamp;
            }

            return read(_shared);
        }
    }

    public void Save(SettingsEntity settings)
    {
        lock (_lock)
        {
            _shared = null;
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);
            File.WriteAllText(_filePath, JsonSerializer.Serialize(settings, JsonOptions));
        }
    }

    private SettingsEntity Load()
    {
        if (!File.Exists(_filePath))
        {
            return WatchlistHelpers.CreateFirstRunSettings();
        }

        try
        {
            return JsonSerializer.Deserialize<SettingsEntity>(File.ReadAllText(_filePath), JsonOptions)
                ?? new SettingsEntity();
        }
        catch (JsonException ex)
        {
            // A malformed file gives bare defaults here, not the first-run settings a missing file
            // gets.
            _logger.LogCaught(ex, LogLevel.Warning);
            return new SettingsEntity();
        }
    }

    private (DateTime Modified, long Length)? GetStamp()
    {
        FileInfo info = new(_filePath);
        return info.Exists ? (info.LastWriteTimeUtc, info.Length) : null;
    }
}
