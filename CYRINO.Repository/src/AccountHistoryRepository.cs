/*
 * Keeps one JSON history file per account in the account-history directory. Get and Save share one
 * lock, so within an instance a read never overlaps a write, and both use GetPath to turn the
 * account name into the file name.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class AccountHistoryRepository(ILogger<AccountHistoryRepository> logger) : IAccountHistoryRepository
{
    private readonly Lock _lock = new();
    private readonly string _directory = AppPathHelpers.GetAccountHistoryDirectory();

    public AccountHistoryEntity Get(string account)
    {
        string path = GetPath(account);
        using Lock.Scope _ = _lock.EnterScope();
        if (!File.Exists(path))
            return new AccountHistoryEntity { Account = account };

        try
        {
            return JsonSerializer.Deserialize<AccountHistoryEntity>(File.ReadAllText(path))
                   ?? new AccountHistoryEntity { Account = account };
        }
        catch (JsonException ex)
        {
            logger.LogCaught(ex, LogLevel.Warning);
            // A file that fails to parse is copied to the same path plus ".bad", replacing any
            // earlier copy, and an empty history is returned; the original stays until the next
            // Save overwrites it.
            File.Copy(path, path + ".bad", overwrite: true);
            return new AccountHistoryEntity { Account = account };
        }
    }

    public void Save(AccountHistoryEntity history)
    {
        string path = GetPath(history.Account);
        using Lock.Scope _ = _lock.EnterScope();
        Directory.CreateDirectory(_directory);
        string temp = path + ".tmp";
        File.WriteAllText(temp, JsonSerializer.Serialize(history));
        File.Move(temp, path, overwrite: true);
    }

    private string GetPath(string account)
    {
        // Each character that is invalid in a file name becomes '_', so "a/b" maps to a_b.json.
        string safeAccount = string.Concat(account.Select(x => Path.GetInvalidFileNameChars().Contains(x) ? '_' : x));

        return Path.Combine(_directory, safeAccount + ".json");
    }
}
