/*
 * Keeps shares-outstanding entries keyed by ticker in one JSON file. The file is loaded once into
 * an in-memory dictionary, which then serves every Get and Save. Save updates the dictionary and
 * rewrites the whole file through a temporary file and a move. A failed write is logged, and the
 * entry stays in memory.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class SharesOutstandingRepository : ISharesOutstandingRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly ILogger<SharesOutstandingRepository> _logger;
    private readonly Lock _lock = new();
    private readonly string _path;
    /// <summary>
    /// Null until the first Load, and never reset afterwards, so edits made to the file outside
    /// this instance are not seen.
    /// </summary>
    private Dictionary<string, SharesOutstandingEntity>? _entries;

    public SharesOutstandingRepository(ILogger<SharesOutstandingRepository> logger)
    {
        _logger = logger;
        _path = Path.Combine(AppPathHelpers.GetAppDataDirectory(), "shares-outstanding.json");
    }

    public SharesOutstandingEntity? Get(string ticker)
    {
        lock (_lock)
        {
            return Load().GetValueOrDefault(ticker);
        }
    }

    public void Save(string ticker, SharesOutstandingEntity entry)
    {
        lock (_lock)
        {
            Dictionary<string, SharesOutstandingEntity> entries = Load();
            // The indexer adds or replaces, so saving a ticker twice keeps the last entry.
            entries[ticker] = entry;

            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

                string tempPath = _path + ".tmp";
                File.WriteAllText(tempPath, JsonSerializer.Serialize(entries, JsonOptions));
                File.Move(tempPath, _path, true);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                _logger.LogCaught(ex, LogLevel.Warning);
            }
        }
    }

    private Dictionary<string, SharesOutstandingEntity> Load()
    {
        if (_entries is not null)
        {
            return _entries;
        }

        try
        {
            // A missing file, or one holding JSON null, leaves _entries null and falls through to
            // the empty dictionary below.
            _entries = File.Exists(_path)
                ? JsonSerializer.Deserialize<Dictionary<string, SharesOutstandingEntity>>(
                    File.ReadAllText(_path), JsonOptions)
                : null;
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            _entries = null;
        }

        // A dictionary created here ignores case in its ticker keys.
        return _entries ?? (_entries = new Dictionary<string, SharesOutstandingEntity>(StringComparer.OrdinalIgnoreCase));
    }
}
