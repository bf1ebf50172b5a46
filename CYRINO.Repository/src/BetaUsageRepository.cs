/*
 * Stores a list of hourly beta usage records in beta-usage.json under the app data directory, as
 * indented JSON wrapped in a BetaUsageFileEntity. Get and Save share one lock, and each Save
 * replaces the whole list.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class BetaUsageRepository : IBetaUsageRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    private readonly string _path;
    private readonly Lock _lock = new();
    private readonly ILogger<BetaUsageRepository>? _logger;

    public BetaUsageRepository(string path, ILogger<BetaUsageRepository>? logger = null)
    {
        _path = path;
        _logger = logger;
    }

    public BetaUsageRepository(ILogger<BetaUsageRepository> logger)
        : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "beta-usage.json"), logger)
    {
    }

    public List<BetaUsageHourEntity> Get()
    {
        using Lock.Scope _ = _lock.EnterScope();
        try
        {
            if (!File.Exists(_path))
                return [];

            BetaUsageFileEntity? file = JsonSerializer.Deserialize<BetaUsageFileEntity>(File.ReadAllText(_path), JsonOptions);
            // Null records and those with an empty LicenseKeyId are dropped, and null position
            // lists become empty ones, so callers can enumerate them without null checks.
            return file?.Hours.Where(x => x is not null && !string.IsNullOrEmpty(x.LicenseKeyId))
                              .Select(x =>
                              {
                                  x.Positions ??= [];
                                  x.FuturesOrOptionsPositions ??= [];
                                  return x;
                              }).ToList() ?? [];
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            // An unreadable or malformed file is logged and read as an empty list; the next Save
            // overwrites it.
            _logger?.LogCaught(ex, LogLevel.Warning);
            return [];
        }
    }

    public void Save(IReadOnlyList<BetaUsageHourEntity> hours)
    {
        using Lock.Scope _ = _lock.EnterScope();
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        string temp = _path + ".tmp";
        // The list is copied with ToList before serializing, then written to a temp file and moved
        // over the target.
        File.WriteAllText(temp, JsonSerializer.Serialize(new BetaUsageFileEntity { Hours = hours.ToList() }, JsonOptions));
        File.Move(temp, _path, overwrite: true);
    }
}
