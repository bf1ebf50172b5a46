/*
 * Stores trade journal data as one JSON file per day, in separate fills and pnl directories under
 * the app data directory. The public methods are thin wrappers that pick a directory and item type
 * and hand them to shared GetDays, Read and Write helpers, which run under one lock. GetDays lists
 * days from the file names. Read returns an empty list for a missing or malformed file. Write
 * replaces a day's file whole.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Globalization;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class TradeJournalRepository : ITradeJournalRepository
{
    private const string DayFormat = "yyyy-MM-dd";

    private readonly string _fillsDirectory;
    private readonly string _pnlDirectory;
    private readonly ILogger<TradeJournalRepository> _logger;
    private readonly Lock _lock = new();

    public TradeJournalRepository(ILogger<TradeJournalRepository> logger)
    {
        _logger = logger;
        string root = Path.Combine(AppPathHelpers.GetAppDataDirectory(), "trade-journal");
        _fillsDirectory = Path.Combine(root, "fills");
        _pnlDirectory = Path.Combine(root, "pnl");
    }

    public IReadOnlyList<DateOnly> GetFillDays() => GetDays(_fillsDirectory);

    public IReadOnlyList<FillEntity> GetFills(DateOnly day) => Read<FillEntity>(_fillsDirectory, day);

    public void SaveFills(DateOnly day, IReadOnlyList<FillEntity> fills) => Write(_fillsDirectory, day, fills);

    public IReadOnlyList<DateOnly> GetPnlDays() => GetDays(_pnlDirectory);

    public IReadOnlyList<PnlSampleEntity> GetPnlSamples(DateOnly day) =>
        Read<PnlSampleEntity>(_pnlDirectory, day);

    public void SavePnlSamples(DateOnly day, IReadOnlyList<PnlSampleEntity> samples) =>
        Write(_pnlDirectory, day, samples);

    private IReadOnlyList<DateOnly> GetDays(string directory)
    {
        lock (_lock)
        {
            if (!Directory.Exists(directory))
            {
                return Array.Empty<DateOnly>();
            }

            // Files whose name is not a date in DayFormat, such as notes.json, are skipped, and
            // the remaining days are returned oldest first.
            return Directory.EnumerateFiles(directory, "*.json")
                .Select(x => DateOnly.TryParseExact(
                    Path.GetFileNameWithoutExtension(x),
                    DayFormat,
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateOnly day)
                    ? (DateOnly?)day
                    : null)
                .OfType<DateOnly>()
                .Order()
                .ToList();
        }
    }

    private List<T> Read<T>(string directory, DateOnly day)
    {
        string path = GetPath(directory, day);
        lock (_lock)
        {
            if (!File.Exists(path))
            {
                return new List<T>();
            }

            try
            {
                // A file holding JSON null yields an empty list.
                return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path)) ?? new List<T>();
            }
            catch (JsonException ex)
            {
                _logger.LogCaught(ex, LogLevel.Warning);
                // A malformed file is renamed to .unreadable, overwriting any earlier copy. It
                // stays on disk for inspection, and the day then reads as empty instead of failing
                // on every call; the next save writes a fresh file.
                File.Move(path, path + ".unreadable", true);
                return new List<T>();
            }
        }
    }

    private void Write<T>(string directory, DateOnly day, IReadOnlyList<T> items)
    {
        string path = GetPath(directory, day);
        lock (_lock)
        {
            Directory.CreateDirectory(directory);

            string tempPath = path + ".tmp";
            // Written as compact JSON to a temporary file and then moved over the day's file, so a
            // failed write leaves the previous contents in place.
            File.WriteAllText(tempPath, JsonSerializer.Serialize(items));
            File.Move(tempPath, path, true);
        }
    }

    /// <summary>
    /// Invariant culture keeps the name in the exact form GetDays parses back, whatever the current
    /// culture.
    /// </summary>
    private static string GetPath(string directory, DateOnly day) =>
        Path.Combine(directory, day.ToString(DayFormat, CultureInfo.InvariantCulture) + ".json");
}
