/*
 * Persists one patch-notes state object as indented JSON in a single file, by default in the app
 * data directory. Calls on the same instance are serialized by one lock. A missing, unreadable or
 * malformed file reads back as a fresh default state instead of throwing.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class PatchNotesRepository : IPatchNotesRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;
    private readonly ILogger<PatchNotesRepository>? _logger;
    private readonly Lock _lock = new();

    public PatchNotesRepository(string path, ILogger<PatchNotesRepository>? logger = null)
    {
        _filePath = path;
        _logger = logger;
    }

    public PatchNotesRepository(ILogger<PatchNotesRepository>? logger)
        : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "patch-notes.json"), logger)
    {
    }

    public PatchNotesStateEntity Get()
    {
        lock (_lock)
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return new PatchNotesStateEntity();
                }

                // A file holding the JSON literal null deserializes to null, and that case also
                // falls back to a default state.
                return JsonSerializer.Deserialize<PatchNotesStateEntity>(File.ReadAllText(_filePath), JsonOptions)
                    ?? new PatchNotesStateEntity();
            }
            catch (Exception ex) when (ex is JsonException or IOException)
            {
                _logger?.LogCaught(ex, LogLevel.Warning);
                return new PatchNotesStateEntity();
            }
        }
    }

    public void Save(PatchNotesStateEntity state)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);

            string tempPath = _filePath + ".tmp";
            // The content goes to a sibling .tmp file first and is then moved over the target, so
            // a failed write leaves the previous file intact; the true argument lets the move
            // overwrite.
            File.WriteAllText(tempPath, JsonSerializer.Serialize(state, JsonOptions));
            File.Move(tempPath, _filePath, true);
        }
    }
}
