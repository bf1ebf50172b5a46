/*
 * Loads and saves chart drawings and per-tool styles as one indented JSON file,
 * chart-drawings.json in the app data directory by default. Get and Save share one lock, and Save
 * writes a temp file and then moves it into place.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class ChartDrawingRepository : IChartDrawingRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    private readonly string _path;
    private readonly Lock _lock = new();
    private readonly ILogger<ChartDrawingRepository>? _logger;

    public ChartDrawingRepository(string path, ILogger<ChartDrawingRepository>? logger = null)
    {
        _path = path;
        _logger = logger;
    }

    public ChartDrawingRepository(ILogger<ChartDrawingRepository> logger)
        : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "chart-drawings.json"), logger)
    {
    }

    public ChartDrawingFileEntity Get()
    {
        using Lock.Scope _ = _lock.EnterScope();
        try
        {
            // A missing file, a null result or a read or parse error all give an empty
            // ChartDrawingFileEntity, never null.
            if (!File.Exists(_path))
                return new ChartDrawingFileEntity();

            ChartDrawingFileEntity? file = JsonSerializer.Deserialize<ChartDrawingFileEntity>(File.ReadAllText(_path), JsonOptions);
            // Drawings without Points and tool styles without Style are dropped, and a null list
            // is read as empty, so a partly damaged file still loads its valid entries.
            return file is null
                ? new ChartDrawingFileEntity()
                : new ChartDrawingFileEntity
                {
                    Drawings = (file.Drawings ?? []).Where(x => x?.Points is not null).ToList(),
                    ToolStyles = (file.ToolStyles ?? []).Where(x => x?.Style is not null).ToList()
                };
        }
        catch (Exception ex) when (ex is JsonException or IOException)
        {
            _logger?.LogCaught(ex, LogLevel.Warning);
            return new ChartDrawingFileEntity();
        }
    }

    /// <summary>
    /// Save stores the entity exactly as given, without the filtering that Get applies.
    /// </summary>
    public void Save(ChartDrawingFileEntity file)
    {
        using Lock.Scope _ = _lock.EnterScope();
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        string temp = _path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(file, JsonOptions));
        File.Move(temp, _path, overwrite: true);
    }
}
