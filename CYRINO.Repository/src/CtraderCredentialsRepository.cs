/*
 * Persists one cTrader app registration and one token set as JSON files in a single directory.
 * Each file is written to a temporary file that is then moved over the target. Secrets pass
 * through Protect before saving and Unprotect after loading, and each file records which
 * protection it used, so data saved without DPAPI still reads back as plain text. Every file
 * operation runs under one shared lock. Read failures of the listed kinds are logged and turned
 * into null, so callers see missing credentials instead of an exception.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Helpers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Repository.Repositories;

/// <summary>
/// Stores cTrader credentials as JSON documents in the per-user app data folder. Tokens are
/// protected with DPAPI on Windows and kept as plain JSON on other operating systems.
/// </summary>
public class CtraderCredentialsRepository : ICtraderCredentialsRepository
{
    /// <summary>
    /// These values are stored in each file's protection field. Unprotect decrypts only when it
    /// reads ProtectionDpapi and passes any other value, including a missing one, through
    /// unchanged.
    /// </summary>
    public const string ProtectionDpapi = "dpapi";
    public const string ProtectionNone = "none";

    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };
    /// <summary>
    /// Extra entropy passed to both Protect and Unprotect. Changing it makes previously saved DPAPI
    /// data fail to decrypt with a CryptographicException, which the Get methods turn into null.
    /// </summary>
    private static readonly byte[] Entropy = Encoding.UTF8.GetBytes("SeltaRa.CTrader.v1");

    private readonly string? _directory;
    private readonly ILogger<CtraderCredentialsRepository>? _logger;
    private readonly CtraderAppEntity? _builtInApp;
    /// <summary>
    /// Serializes all reads, writes and deletes of both files within this instance.
    /// </summary>
    private readonly Lock _lock = new();

    public CtraderCredentialsRepository(
        string directory,
        ILogger<CtraderCredentialsRepository>? logger = null,
        CtraderAppEntity? builtInApp = null)
    {
        _directory = directory;
        _logger = logger;
        _builtInApp = builtInApp;
    }

    /// <summary>Uses the per-user application data directory.</summary>
    public CtraderCredentialsRepository(ILogger<CtraderCredentialsRepository>? logger)
        : this(AppPathHelpers.GetAppDataDirectory(), logger, CtraderBuiltInApp.Get())
    {
    }

    private string AppFilePath => Path.Combine(_directory!, "ctrader-app.json");

    private string TokenFilePath => Path.Combine(_directory!, "ctrader-tokens.json");

    public CtraderAppEntity? GetBuiltInApp() => _builtInApp;

    public CtraderAppEntity? GetOwnApp()
    {
        using Lock.Scope _ = _lock.EnterScope();

        try
        {
            if (!File.Exists(AppFilePath))
            {
                return null;
            }

            var file = JsonSerializer.Deserialize<AppFile>(File.ReadAllText(AppFilePath), JsonOptions);
            if (file == null)
            {
                return null;
            }

            // A missing clientId becomes an empty string, and an empty or missing secret skips
            // Unprotect instead of decrypting nothing.
            return new CtraderAppEntity
            {
                ClientId = file.ClientId ?? string.Empty,
                ClientSecret = string.IsNullOrEmpty(file.ClientSecret) ? string.Empty : Unprotect(file.Protection, file.ClientSecret),
                RedirectPort = file.RedirectPort
            };
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or CryptographicException or FormatException)
        {
            _logger?.LogCaught(ex, LogLevel.Warning);
            return null;
        }
    }

    public void SaveOwnApp(CtraderAppEntity app)
    {
        // Encryption happens before taking the lock, because Protect is static and touches no
        // shared state.
        var (protection, stored) = Protect(app.ClientSecret);
        var file = new AppFile
        {
            ClientId = app.ClientId,
            ClientSecret = stored,
            RedirectPort = app.RedirectPort,
            Protection = protection
        };

        using Lock.Scope _ = _lock.EnterScope();
        Write(AppFilePath, JsonSerializer.Serialize(file, JsonOptions));
    }

    public void DeleteOwnApp()
    {
        using Lock.Scope _ = _lock.EnterScope();
        File.Delete(AppFilePath);
        // Also removes a temp file left by an interrupted Write, so no copy of the secret remains
        // beside the deleted file.
        File.Delete(AppFilePath + ".tmp");
    }

    public CtraderTokenEntity? GetToken()
    {
        using Lock.Scope _ = _lock.EnterScope();

        try
        {
            if (!File.Exists(TokenFilePath))
            {
                return null;
            }

            // The token is stored in two layers: an outer TokenFile whose Data holds the token
            // entity's own JSON, protected as one string.
            var file = JsonSerializer.Deserialize<TokenFile>(File.ReadAllText(TokenFilePath), JsonOptions);
            if (file == null || string.IsNullOrEmpty(file.Data))
            {
                return null;
            }

            // A DPAPI-protected file read on another OS throws in Unprotect and lands in the catch
            // below.
            return JsonSerializer.Deserialize<CtraderTokenEntity>(Unprotect(file.Protection, file.Data), JsonOptions);
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException or CryptographicException or FormatException)
        {
            _logger?.LogCaught(ex, LogLevel.Warning);
            return null;
        }
    }

    public void SaveToken(CtraderTokenEntity token)
    {
        var (protection, data) = Protect(JsonSerializer.Serialize(token, JsonOptions));
        var file = new TokenFile { Protection = protection, Data = data };

        using Lock.Scope _ = _lock.EnterScope();
        Write(TokenFilePath, JsonSerializer.Serialize(file, JsonOptions));
    }

    public void DeleteToken()
    {
        using Lock.Scope _ = _lock.EnterScope();
        File.Delete(TokenFilePath);
        File.Delete(TokenFilePath + ".tmp");
    }

    private static void Write(string path, string text)
    {
        var directory = Path.GetDirectoryName(path);
        Directory.CreateDirectory(directory!);

        var temp = path + ".tmp";
        // A temp file left by an earlier failed write must be removed first, because CreateNew
        // refuses to open an existing file.
        File.Delete(temp);

        var options = new FileStreamOptions
        {
            Mode = FileMode.CreateNew,
            Access = FileAccess.Write
        };

        if (!OperatingSystem.IsWindows())
        {
            // On Unix the temp file is created readable and writable by the owner only, and the
            // move carries that mode to the final path.
            options.UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite;
        }

        using (var stream = new FileStream(temp, options))
        using (var writer = new StreamWriter(stream, new UTF8Encoding(false)))
        {
            writer.Write(text);
        }

        // The target is replaced only after the full text is written and the stream is closed, so
        // a failed write leaves the previous file in place.
        File.Move(temp, path, overwrite: true);
    }

    private static (string Protection, string Data) Protect(string text)
    {
        if (!OperatingSystem.IsWindows())
        {
            return (ProtectionNone, text);
        }

        // CurrentUser scope ties the ciphertext to the signed-in Windows account. The bytes are
        // Base64-encoded so they fit in a JSON string.
        var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), Entropy, DataProtectionScope.CurrentUser);
        return (ProtectionDpapi, Convert.ToBase64String(bytes));
    }

    private static string Unprotect(string? protection, string data)
    {
        if (protection != ProtectionDpapi)
        {
            return data;
        }

        // Data marked as DPAPI cannot be decrypted off Windows, so this throws instead of
        // returning ciphertext as if it were the secret.
        if (!OperatingSystem.IsWindows())
        {
            throw new CryptographicException("The cTrader credentials were encrypted on Windows.");
        }

        var bytes = ProtectedData.Unprotect(Convert.FromBase64String(data), Entropy, DataProtectionScope.CurrentUser);
        return Encoding.UTF8.GetString(bytes);
    }

    private sealed class AppFile
    {
        [JsonPropertyName("clientId")]
        public string? ClientId { get; set; }

        [JsonPropertyName("clientSecret")]
        public string? ClientSecret { get; set; }

        [JsonPropertyName("redirectPort")]
        public int? RedirectPort { get; set; }

        [JsonPropertyName("protection")]
        public string? Protection { get; set; }
    }

    /// <summary>
    /// It has no JsonPropertyName attributes, so its JSON uses the property names Protection and
    /// Data as written. A file without a protection field reads as ProtectionNone.
    /// </summary>
    private sealed class TokenFile
    {
        public string Protection { get; set; } = ProtectionNone;
        public string Data { get; set; } = string.Empty;
    }
}
