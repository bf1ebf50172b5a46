/*
 * Persists a single account session (id, username, refresh token and its expiry) as an indented
 * JSON file, by default support-session.json in the app data directory. On Windows, Save encrypts
 * the refresh token with DPAPI for the current user and marks the file "dpapi". Elsewhere it
 * stores the token as is, marks it "none", and makes the file readable only by its owner. Get
 * reverses this through Unprotect and returns null for anything it cannot use. One lock covers
 * Get, Save and Delete.
 */
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace CYRINO.Repository.Repositories;

public class AccountSessionRepository : IAccountSessionRepository
{
    public const string ProtectionDpapi = "dpapi";
    public const string ProtectionNone = "none";

    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true
    };

    /// <summary>
    /// Additional entropy passed to both Protect and Unprotect; changing it makes every previously
    /// saved token unreadable, so Get would return null for them.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SeltaRa.SupportSession.v1");

    private readonly string _path;
    private readonly Lock _lock = new();
    private readonly ILogger<AccountSessionRepository>? _logger;

    public AccountSessionRepository(string path, ILogger<AccountSessionRepository>? logger = null)
    {
        _path = path;
        _logger = logger;
    }

    public AccountSessionRepository(ILogger<AccountSessionRepository> logger)
        : this(Path.Combine(AppPathHelpers.GetAppDataDirectory(), "support-session.json"), logger)
    {
    }

    public AccountSessionEntity? Get()
    {
        using Lock.Scope _ = _lock.EnterScope();
        try
        {
            if (!File.Exists(_path))
                return null;

            AccountSessionFileEntity? file = JsonSerializer.Deserialize<AccountSessionFileEntity>(
                File.ReadAllText(_path), JsonOptions);

            // An Id of zero or below counts as no session.
            if (file is null || file.Id <= 0)
                return null;

            string? token = Unprotect(file);
            if (string.IsNullOrEmpty(token))
                return null;

            return new AccountSessionEntity
            {
                Id = file.Id,
                RefreshToken = token,
                RefreshTokenExpiresAt = file.RefreshTokenExpiresAt,
                Username = file.Username
            };
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException
                                        or CryptographicException or FormatException)
        {
            // Read, parse and decryption errors are logged as warnings and treated as no stored
            // session rather than thrown to the caller.
            _logger?.LogCaught(ex, LogLevel.Warning);
            return null;
        }
    }

    public void Save(AccountSessionEntity session)
    {
        var file = new AccountSessionFileEntity
        {
            Id = session.Id,
            RefreshTokenExpiresAt = session.RefreshTokenExpiresAt,
            Username = session.Username
        };

        if (OperatingSystem.IsWindows())
        {
            file.TokenProtection = ProtectionDpapi;
            file.TokenData = Convert.ToBase64String(
                ProtectedData.Protect(Encoding.UTF8.GetBytes(session.RefreshToken), Entropy, DataProtectionScope.CurrentUser));
        }
        else
        {
            file.TokenProtection = ProtectionNone;
            file.TokenData = session.RefreshToken;
        }

        using Lock.Scope _ = _lock.EnterScope();
        Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
        string temp = _path + ".tmp";
        // Any stale temp file is removed first because FileMode.CreateNew fails when the file
        // already exists.
        File.Delete(temp);
        var streamOptions = new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write };
        // Outside Windows the temp file is created with owner read and write only, and the rename
        // carries that mode to the final file.
        if (!OperatingSystem.IsWindows())
            streamOptions.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
        using (var stream = new FileStream(temp, streamOptions))
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
            writer.Write(JsonSerializer.Serialize(file, JsonOptions));

        File.Move(temp, _path, overwrite: true);
    }

    public void Delete()
    {
        using Lock.Scope _ = _lock.EnterScope();
        File.Delete(_path);
        // The temp file is removed as well, so a leftover from an interrupted Save does not
        // remain.
        File.Delete(_path + ".tmp");
    }

    private static string? Unprotect(AccountSessionFileEntity file)
    {
        if (file.TokenProtection != ProtectionDpapi)
            return file.TokenData;

        // A DPAPI token cannot be opened off Windows; Get catches this exception and returns null.
        if (!OperatingSystem.IsWindows())
            throw new CryptographicException("The account session was encrypted on Windows.");

        return Encoding.UTF8.GetString(
            ProtectedData.Unprotect(Convert.FromBase64String(file.TokenData!), Entropy, DataProtectionScope.CurrentUser));
    }
}
