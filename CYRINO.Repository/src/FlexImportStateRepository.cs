/*
 * Loads and saves one import state object as an indented JSON file in the app data directory, with
 * one lock serializing both operations within an instance.
 */
using System.Text.Json;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories;

public class FlexImportStateRepository : IFlexImportStateRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly ILogger<FlexImportStateRepository> _logger;
    private readonly Lock _lock = new();
    private readonly string _path;

    public FlexImportStateRepository(ILogger<FlexImportStateRepository> logger)
    {
        _logger = logger;
        _path = Path.Combine(AppPathHelpers.GetAppDataDirectory(), "flex-import.json");
    }

    public FlexImportStateEntity Get()
    {
        using var _ = _lock.EnterScope();
        if (!File.Exists(_path))
        {
            return new FlexImportStateEntity();
        }

        try
        {
            // A missing file, a file holding JSON null and invalid JSON all yield a fresh default
            // state. Other read errors, such as IOException, are not caught here and reach the
            // caller.
            return JsonSerializer.Deserialize<FlexImportStateEntity>(File.ReadAllText(_path), JsonOptions) ?? new FlexImportStateEntity();
        }
        catch (JsonException ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            return new FlexImportStateEntity();
        }
    }

    public void Save(FlexImportStateEntity state)
    {
        using var _ = _lock.EnterScope();
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);

        var temp = _path + ".tmp";
        // The state is written to a temp file first and then moved over the real file, so the old
        // state is replaced only once the new text is fully written.
        File.WriteAllText(temp, JsonSerializer.Serialize(state, JsonOptions));
        File.Move(temp, _path, true);
    }
}
