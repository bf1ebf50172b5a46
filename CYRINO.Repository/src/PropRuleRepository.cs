/*
 * Loads and saves a rules file holding a list of accounts as indented JSON, under one lock per
 * instance. Get repairs what it reads: it drops accounts that are null or have an empty Account
 * name, and it gives each remaining account a non-null State. A missing, unreadable or malformed
 * file yields a new default file object. Save writes to a temporary file and then moves it over
 * the target.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class PropRuleRepository : IPropRuleRepository
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private readonly string _filePath;
    private readonly ILogger<PropRuleRepository>? _logger;
    private readonly Lock _lock = new();

    public PropRuleRepository(string path, ILogger<PropRuleRepository>? logger = null)
    {
        _filePath = path;
        _logger = logger;
    }

    public PropRuleRepository(ILogger<PropRuleRepository>? logger)
        : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "prop-rules.json"), logger)
    {
    }

    public PropRulesFileEntity Get()
    {
        lock (_lock)
        {
            try
            {
                if (!File.Exists(_filePath))
                {
                    return new PropRulesFileEntity();
                }

                PropRulesFileEntity? file = JsonSerializer.Deserialize<PropRulesFileEntity>(
                    File.ReadAllText(_filePath), JsonOptions);
                if (file is null)
                {
                    return new PropRulesFileEntity();
                }

                // Example: accounts [{Account:"A"}, null, {Account:""}] leave only "A".
                file.Accounts = file.Accounts.Where(x => !string.IsNullOrEmpty(x?.Account)).ToList();
                foreach (PropAccountEntity account in file.Accounts)
                {
                    // A missing State is filled in so callers can read account.State without null
                    // checks. The repair lives only in memory until the file is saved again.
                    account.State ??= new PropAccountStateEntity();
                }

                return file;
            }
            catch (Exception ex) when (ex is JsonException or IOException)
            {
                _logger?.LogCaught(ex, LogLevel.Warning);
                return new PropRulesFileEntity();
            }
        }
    }

    public void Save(PropRulesFileEntity file)
    {
        lock (_lock)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_filePath)!);

            string tempPath = _filePath + ".tmp";
            File.WriteAllText(tempPath, JsonSerializer.Serialize(file, JsonOptions));
            // Passing true lets the move replace the existing file.
            File.Move(tempPath, _filePath, true);
        }
    }
}
