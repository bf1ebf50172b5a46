/*
 * Stores the price alerts as indented JSON, wrapped in a file object that holds them in an Alerts
 * list. Get turns a missing or corrupt file into an empty list and logs the error when a logger
 * was given. Save replaces the file by writing a temporary copy and moving it into place. Both
 * methods run under one lock per instance.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class PriceAlertRepository : IPriceAlertRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;
    private readonly ILogger<PriceAlertRepository>? _logger;
    private readonly Lock _lock = new();

    public PriceAlertRepository(string path, ILogger<PriceAlertRepository>? logger = null)
    {
        _filePath = path;
        _logger = logger;
    }

    public PriceAlertRepository(ILogger<PriceAlertRepository>? logger)
        : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "price-alerts.json"), logger)
    {
    }

    public List<PriceAlertEntity> Get()
    {
        lock (_lock)
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return new List<PriceAlertEntity>();
                }

                PriceAlertFileEntity? file = JsonSerializer.Deserialize<PriceAlertFileEntity>(
                    File.ReadAllText(_filePath), JsonOptions);
                // Null entries and alerts without a contract are dropped, so a file with one bad
                // alert still loads the rest. A file holding JSON null gives an empty list.
                return file?.Alerts.Where(x => x?.Contract is not null).ToList()
                    ?? new List<PriceAlertEntity>();
            }
            catch (Exception ex) when (ex is JsonException or IOException)
            {
                _logger?.LogCaught(ex, LogLevel.Warning);
                return new List<PriceAlertEntity>();
            }
        }
    }

    public void Save(IReadOnlyList<PriceAlertEntity> alerts)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);

            // The alerts are copied into the wrapper's list so they serialize under the Alerts
            // property.
            PriceAlertFileEntity file = new() { Alerts = alerts.ToList() };
            string tempPath = _filePath + ".tmp";
            File.WriteAllText(tempPath, JsonSerializer.Serialize(file, JsonOptions));
            // Overwrite is allowed, so the finished temporary file replaces the old one in a
            // single move.
            File.Move(tempPath, _filePath, true);
        }
    }
}
