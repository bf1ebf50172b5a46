/*
 * Checks a release feed for newer builds, downloads the matching asset under a size cap with a
 * SHA-256 check, stages it next to the installation, and later swaps it in and relaunches. The
 * constructor works out the install kind and any reason updating is blocked. DownloadAsync and
 * ApplyAndRestart branch on that kind (setup installer, AppImage, or unpacked folder), and
 * ApplyAndRestart needs the staged files that a completed DownloadAsync leaves behind.
 * GetLatestReleaseAsync keeps an ETag cache and a rate-limit deadline under a lock. CleanUp
 * removes leftover staging and previous-install files for the current kind.
 */
using System.Diagnostics;
using System.Formats.Tar;
using System.IO.Compression;
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Updates;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IProcesses;
using UpdateValidationCodes = CYRINO.Contracts.Enums.ValidationCodes.UpdateValidationCodes;
using ValidationExtensions = DrabeTia.Validation.Contracts.Extensions;

namespace CYRINO.App.Services;

public class AppUpdater : IAppUpdater
{
    private readonly HttpClient _http;
    private readonly ILogger<AppUpdater> _logger;
    private readonly TimeProvider _timeProvider;

    /// <summary>
    /// Guards _latestCache and _rateLimitedUntil, which overlapping GetLatestReleaseAsync calls
    /// read and write; the HTTP request itself runs outside the lock.
    /// </summary>
    private readonly Lock _cacheLock = new();
    /// <summary>
    /// The trailing separator is trimmed so SiblingDirectory sees the folder itself rather than an
    /// empty last segment. For example, "/opt/app/" becomes "/opt/app", with parent "/opt" and name
    /// "app".
    /// </summary>
    private readonly string _installDirectory = Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);
    private readonly string _setupStagingDirectory = Path.Combine(Path.GetTempPath(), "LimitlessWorkstation-update");
    /// <summary>
    /// Nothing here writes to this folder; CleanUp only deletes it for Windows setup installs.
    /// </summary>
    private readonly string _legacySetupStagingDirectory = Path.Combine(Path.GetTempPath(), "SeltaRa-update");
    /// <summary>
    /// Set when running from an AppImage; the AppImage paths dereference it with the null-forgiving
    /// operator, so they rely on it being non-null whenever the install kind is AppImage.
    /// </summary>
    private readonly string? _appImagePath = Environment.GetEnvironmentVariable("APPIMAGE");

    /// <summary>
    /// Holds the ETag and parsed release from the last successful fetch. The ETag is sent back as
    /// If-None-Match so a 304 reply can reuse the release. It is null when the server sent no ETag.
    /// </summary>
    private (string ETag, AppReleaseDto Release)? _latestCache;
    /// <summary>
    /// Before this instant, GetLatestReleaseAsync throws without contacting the server; the default
    /// value means no limit is active.
    /// </summary>
    private DateTimeOffset _rateLimitedUntil;

    private const string ArchiveFolderName = "LimitlessWorkstation";
    private const string ExecutableName = "LimitlessWorkstation";
    private const string SetupLogFileName = "windows-setup.log";
    /// <summary>
    /// 300 MiB, which is 314,572,800 bytes. DownloadFileAsync checks it against the advertised
    /// length and again while streaming.
    /// </summary>
    private const long MaxDownloadSize = 300L * 1024 * 1024;

    /// <summary>
    /// Each pair is an older entry name and the current file it should point to. After a folder
    /// swap, KeepLegacyArchiveLinks recreates the older name as a symlink when the replaced
    /// installation had it.
    /// </summary>
    private static readonly (string LegacyEntryName, string CurrentName)[] LegacyArchiveLinks =
    [
        ("SeltaRa", "LimitlessWorkstation"),
        ("seltara.png", "limitlessworkstation.png"),
    ];

    private readonly AppInstallKind _installKind;

    public AppUpdater(ILogger<AppUpdater> logger, TimeProvider timeProvider)
        : this(logger, timeProvider, new SocketsHttpHandler())
    {
    }

    /// <summary>
    /// Lets a caller supply the HTTP transport; the two-argument constructor passes a new
    /// SocketsHttpHandler.
    /// </summary>
    public AppUpdater(ILogger<AppUpdater> logger, TimeProvider timeProvider, HttpMessageHandler handler)
    {
        _logger = logger;
        _timeProvider = timeProvider;
        _http = CreateHttpClient(handler, logger);
        // Falls back to "0.0.0" when there is no entry assembly or it lacks the informational
        // version attribute.
        CurrentVersion =
            Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                ?.InformationalVersion ?? "0.0.0";
        // Detection combines the APPIMAGE and APPDIR variables, the "installed-by-package" and
        // "installed-by-setup" marker files in the install folder, and whether the OS is Windows.
        _installKind = UpdateHelpers.GetInstallKind(_appImagePath, Environment.GetEnvironmentVariable("APPDIR"),
            _installDirectory, File.Exists(Path.Combine(_installDirectory, "installed-by-package")),
            OperatingSystem.IsWindows(), File.Exists(Path.Combine(_installDirectory, "installed-by-setup")));
        // Must run after _installKind and CurrentVersion are set, because it reads both. It may
        // also write and delete a probe file during construction.
        CannotInstallReason = GetCannotInstallReason();
    }

    public string CurrentVersion { get; }

    public string AssetSuffix => UpdateHelpers.GetAssetSuffix(_installKind);

    public string? CannotInstallReason { get; }

    /// <summary>
    /// The sibling folder the new build is unpacked into. Sharing the installation folder's parent keeps the
    /// swap on the same volume. The leading dot hides it on POSIX systems.
    /// </summary>
    private string StagingDirectory => SiblingDirectory("update");

    /// <summary>
    /// Receives the replaced installation during a folder swap and stays there until the next swap
    /// or CleanUp.
    /// </summary>
    private string PreviousDirectory => SiblingDirectory("old");
    private string SetupStagingFile => Path.Combine(_setupStagingDirectory, "LimitlessWorkstation-setup.exe");

    /// <summary>
    /// A hidden file in the AppImage's own directory, so the later File.Move replaces the file in
    /// place. For example, "/apps/x.AppImage" stages as "/apps/.x.AppImage.update".
    /// </summary>
    private string AppImageStagingFile => Path.Combine(Path.GetDirectoryName(_appImagePath!)!,
        "." + Path.GetFileName(_appImagePath)! + ".update");

    public async Task<AppReleaseDto> GetLatestReleaseAsync(CancellationToken cancellationToken = default)
    {
        (string ETag, AppReleaseDto Release)? cached;
        DateTimeOffset rateLimitedUntil;
        // Both fields are copied under the lock, and the lock is released before anything is
        // awaited.
        using (_cacheLock.EnterScope())
        {
            cached = _latestCache;
            rateLimitedUntil = _rateLimitedUntil;
        }

        var now = _timeProvider.GetUtcNow();
        // While the recorded deadline is still ahead, the request is skipped entirely.
        if (now < rateLimitedUntil)
        {
            throw RateLimited(rateLimitedUntil);
        }

        using var request = new HttpRequestMessage(HttpMethod.Get, "https://vendor.example/releases/latest.json");
        // With a cached ETag, the request is conditional, so an unchanged feed returns 304 with no
        // body.
        if (cached is not null)
        {
            request.Headers.TryAddWithoutValidation("If-None-Match", cached.Value.ETag);
        }

        using var response = await _http.SendAsync(request, cancellationToken);
        // A 304 without a cached release falls through. Unless the helper treats it as a rate
        // limit, it then fails at EnsureSuccessStatusCode, since 304 is outside 2xx.
        if (response.StatusCode == HttpStatusCode.NotModified && cached is not null)
        {
            return cached.Value.Release;
        }

        // Retry-After may be a delta or an absolute date; a date is turned into a delta from now,
        // so a date 90 seconds ahead yields 90 seconds. The helper combines this with the status
        // code and the x-ratelimit headers to decide whether a deadline applies.
        var retryAfter = response.Headers.RetryAfter;
        var reset = UpdateHelpers.GetRateLimitRetryAt(
            (int)response.StatusCode,
            HeaderValue(response, "x-ratelimit-remaining"),
            HeaderValue(response, "x-ratelimit-reset"),
            retryAfter?.Delta ?? (retryAfter?.Date is { } retryAfterDate ? retryAfterDate - now : null),
            now);
        // Storing the deadline makes later calls fail fast until it passes, not just this one.
        if (reset is { } retryAt)
        {
            using (_cacheLock.EnterScope())
            {
                _rateLimitedUntil = retryAt;
            }

            throw RateLimited(retryAt);
        }

        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        var release = ReadRelease(document.RootElement);

        // The header value's ToString keeps its quotes and any W/ prefix, the form If-None-Match
        // expects. A response without an ETag clears the cache.
        var etag = response.Headers.ETag?.ToString();
        using (_cacheLock.EnterScope())
        {
            _latestCache = etag is null ? null : (etag, release);
        }

        return release;
    }

    /// <summary>
    /// Fetches the full list with no ETag caching and no rate-limit bookkeeping. Entries without a
    /// "draft" property are kept, and only those with draft set to true are dropped.
    /// </summary>
    public async Task<List<AppReleaseDto>> GetReleasesAsync(CancellationToken cancellationToken = default)
    {
        using var response = await _http.GetAsync("https://vendor.example/releases/releases.json", cancellationToken);
        response.EnsureSuccessStatusCode();
        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var document = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        return document.RootElement.EnumerateArray()
            .Where(x => !x.TryGetProperty("draft", out var draft) || !draft.GetBoolean())
            .Select(ReadRelease)
            .ToList();
    }

    /// <summary>
    /// AppImage and Windows setup installs each download a single file. Any other kind downloads a
    /// gzip tarball, unpacks it into StagingDirectory and checks that the launcher is present. Any
    /// failure there deletes the whole staging folder, so ApplyAndRestart never sees a partial
    /// build.
    /// </summary>
    public async Task DownloadAsync(AppReleaseAssetDto asset, IProgress<double>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (_installKind == AppInstallKind.AppImage)
        {
            await DownloadAppImageAsync(asset, progress, cancellationToken);
            return;
        }

        if (_installKind == AppInstallKind.WindowsSetup)
        {
            await DownloadSetupAsync(asset, progress, cancellationToken);
            return;
        }

        var staging = StagingDirectory;
        // A staging folder left from an earlier attempt is removed first, so the extraction starts
        // empty.
        if (Directory.Exists(staging))
        {
            Directory.Delete(staging, true);
        }

        Directory.CreateDirectory(staging);

        var archivePath = Path.Combine(staging, "release.tar.gz");
        try
        {
            var digest = await DownloadFileAsync(asset, archivePath, progress, cancellationToken);
            if (!UpdateHelpers.MatchesDigest(asset.Digest, digest))
            {
                throw new InvalidOperationException(ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateDigestMismatch));
            }

            await using (var archive = File.OpenRead(archivePath))
            await using (var tar = new GZipStream(archive, CompressionMode.Decompress))
            {
                // Extraction runs without overwriting, so entries that collide with existing files
                // make it throw. The staging folder holds only release.tar.gz at this point.
                await TarFile.ExtractToDirectoryAsync(tar, staging, false, cancellationToken);
            }

            // The archive is deleted so the staging folder holds only the extracted tree.
            File.Delete(archivePath);

            // ApplyAndRestart moves this extracted folder into place and launches the file at this
            // path, so its absence is rejected here.
            if (!File.Exists(Path.Combine(staging, ArchiveFolderName, ExecutableName)))
            {
                throw new InvalidOperationException(ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateMissingExecutable, $"{ArchiveFolderName}/{ExecutableName}"));
            }
        }
        catch
        {
            Directory.Delete(staging, true);
            throw;
        }
    }

    /// <summary>
    /// Installs the downloaded build and restarts the application. A portable installation is swapped in by
    /// renaming folders next to the installation, so both moves stay on its own volume.
    /// </summary>
    public void ApplyAndRestart()
    {
        // The downloaded installer gets this process id and a log path through
        // GetWindowsSetupArguments. This branch starts it and returns without ending the current
        // process.
        if (_installKind == AppInstallKind.WindowsSetup)
        {
            var logsDirectory = AppPathHelpers.GetLogsDirectory();
            Directory.CreateDirectory(logsDirectory);

            var info = new ProcessStartInfo(SetupStagingFile) { UseShellExecute = false };
            foreach (var argument in UpdateHelpers.GetWindowsSetupArguments(Environment.ProcessId,
                         Path.Combine(logsDirectory, SetupLogFileName)))
            {
                info.ArgumentList.Add(argument);
            }

            Process.Start(info)?.Dispose();
            return;
        }

        if (_installKind == AppInstallKind.AppImage)
        {
            // Overwriting renames the staged file onto the running AppImage within the same
            // directory, then relaunches it once this process exits.
            File.Move(AppImageStagingFile, _appImagePath!, true);
            StartAfterExit(_appImagePath!);
            return;
        }

        // Swap order: clear any old previous folder, move the installation aside, then move the
        // staged build in. If the second move fails, the first is undone, so the install path is
        // never left empty.
        var staged = Path.Combine(StagingDirectory, ArchiveFolderName);
        var previous = PreviousDirectory;
        if (Directory.Exists(previous))
        {
            Directory.Delete(previous, true);
        }

        Directory.Move(_installDirectory, previous);
        try
        {
            Directory.Move(staged, _installDirectory);
        }
        catch
        {
            Directory.Move(previous, _installDirectory);
            throw;
        }

        // The staging folder is removed after a successful swap. The previous installation is kept
        // until CleanUp.
        Directory.Delete(StagingDirectory, true);
        KeepLegacyArchiveLinks(previous);

        // Launches the executable at the root of the swapped-in folder, the same file
        // DownloadAsync checked inside the staged build.
        StartAfterExit(Path.Combine(_installDirectory, ArchiveFolderName));
    }

    /// <summary>
    /// A link is created only when the replaced installation had the older entry, the new one lacks
    /// it, and the current target file exists. IO and permission errors are logged as warnings and
    /// that entry is skipped.
    /// </summary>
    private void KeepLegacyArchiveLinks(string previousDirectory)
    {
        foreach (var (legacyEntryName, currentName) in LegacyArchiveLinks)
        {
            var link = Path.Combine(_installDirectory, legacyEntryName);
            try
            {
                var previousEntry = Path.Combine(previousDirectory, legacyEntryName);
                if (Path.Exists(previousEntry) &&
                    !Path.Exists(link) &&
                    File.Exists(Path.Combine(_installDirectory, currentName)))
                {
                    // The target is a bare file name, so the link resolves relative to its own
                    // folder.
                    File.CreateSymbolicLink(link, currentName);
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            }
        }
    }

    /// <summary>
    /// Does nothing when updating is blocked. Each deleter runs on its own, so a failed deletion
    /// does not stop the others; IO and permission errors are logged at debug level.
    /// </summary>
    public void CleanUp()
    {
        if (CannotInstallReason is not null)
        {
            return;
        }

        // The default arm covers folder installs, which leave a previous-install folder and
        // possibly a staging folder.
        Action[] deleters = _installKind switch
        {
            AppInstallKind.AppImage => [() => File.Delete(AppImageStagingFile)],
            AppInstallKind.WindowsSetup =>
            [
                () => DeleteDirectoryIfExists(_setupStagingDirectory),
                () => DeleteDirectoryIfExists(_legacySetupStagingDirectory),
            ],
            _ => [() => DeleteDirectoryIfExists(PreviousDirectory), () => DeleteDirectoryIfExists(StagingDirectory)],
        };

        foreach (var delete in deleters)
        {
            try
            {
                delete();
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                LogHelpers.LogCaught(_logger, ex, LogLevel.Debug);
            }
        }
    }

    private static void DeleteDirectoryIfExists(string directory)
    {
        if (Directory.Exists(directory))
        {
            Directory.Delete(directory, true);
        }
    }

    /// <summary>
    /// The temporary folder is recreated empty for each attempt, and removed as a whole if the
    /// download or digest check fails.
    /// </summary>
    private async Task DownloadSetupAsync(AppReleaseAssetDto asset, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        DeleteDirectoryIfExists(_setupStagingDirectory);
        Directory.CreateDirectory(_setupStagingDirectory);
        try
        {
            var digest = await DownloadFileAsync(asset, SetupStagingFile, progress, cancellationToken);
            if (!UpdateHelpers.MatchesDigest(asset.Digest, digest))
            {
                throw new InvalidOperationException(ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateDigestMismatch));
            }
        }
        catch
        {
            Directory.Delete(_setupStagingDirectory, true);
            throw;
        }
    }

    private async Task DownloadAppImageAsync(AppReleaseAssetDto asset, IProgress<double>? progress,
        CancellationToken cancellationToken)
    {
        // No prior delete is needed, because File.Create in DownloadFileAsync overwrites any
        // earlier partial file.
        var staging = AppImageStagingFile;
        try
        {
            var digest = await DownloadFileAsync(asset, staging, progress, cancellationToken);
            if (!UpdateHelpers.MatchesDigest(asset.Digest, digest))
            {
                throw new InvalidOperationException(ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateDigestMismatch));
            }

            // Sets mode 0755 (rwxr-xr-x), so the replacement is executable before it is moved over
            // the running AppImage.
            if (OperatingSystem.IsLinux())
            {
                File.SetUnixFileMode(staging, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute
                                              | UnixFileMode.GroupRead | UnixFileMode.GroupExecute | UnixFileMode.OtherRead | UnixFileMode.OtherExecute);
            }
        }
        catch
        {
            File.Delete(staging);
            throw;
        }
    }

    private static void StartAfterExit(string executable)
    {
        // The shell polls until this process is gone or left as a zombie, then replaces itself with the new
        // build. The $0 placeholder keeps the first argument from becoming the shell's name.
        var info = new ProcessStartInfo("/bin/sh")
        {
            UseShellExecute = false,
            ArgumentList =
            {
                "-c",
                "while [ -e \"/proc/$1\" ] && ! grep -q '^[^)]*) Z' \"/proc/$1/stat\" 2>/dev/null; do sleep 0.5; done; exec \"$2\"",
                "lt-update"
            }
        };
        // The order matters: the process id becomes $1 and the executable path becomes $2 in the
        // script.
        info.ArgumentList.Add(Environment.ProcessId.ToString());
        info.ArgumentList.Add(executable);

        // Disposing only releases the handle; the shell keeps running and outlives this process.
        Process.Start(info)?.Dispose();
    }

    /// <summary>
    /// Builds a hidden sibling of the install folder. For example, "/opt/app" with "update" gives
    /// "/opt/.app.update".
    /// </summary>
    private string SiblingDirectory(string suffix)
    {
        return Path.Combine(Path.GetDirectoryName(_installDirectory)!,
            "." + Path.GetFileName(_installDirectory) + "." + suffix);
    }

    /// <summary>
    /// Checks run in order and the first match wins, so a dev version blocks updates whatever the
    /// install kind.
    /// </summary>
    private string? GetCannotInstallReason()
    {
        if (UpdateHelpers.IsDevVersion(CurrentVersion))
        {
            return ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateDevVersion);
        }

        if (_installKind == AppInstallKind.Package)
        {
            // Package installs are never updated here. The message depends on whether the apt
            // sources configure the repository.
            return UpdateHelpers.IsAptRepositoryConfigured(ReadAptSources())
                ? ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateDistributionNoReleasePackage)
                : ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateDistributionNotConfigured, "https://vendor.example/download/");
        }

        if (_installKind == AppInstallKind.AppImage)
        {
            return !OperatingSystem.IsLinux()
                ? ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdatePlatformUnsupported)
                : GetWriteProblem(Path.GetDirectoryName(_appImagePath)!);
        }

        if (_installKind == AppInstallKind.MacOS)
        {
            return ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateMacOsManualUpdate, "https://vendor.example/download/");
        }

        // Only folder and Windows setup installs reach this point. They need Linux or Windows, and
        // the process must be running from the expected launcher.
        if ((!OperatingSystem.IsLinux() && !OperatingSystem.IsWindows()) ||
            !UpdateHelpers.IsReleaseLauncher(Environment.ProcessPath, _installDirectory, ExecutableName, OperatingSystem.IsWindows()))
        {
            return ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdatePlatformUnsupported);
        }

        // The setup installer writes into the install folder itself, while a folder swap creates
        // siblings, so the parent must be writable.
        return GetWriteProblem(_installKind == AppInstallKind.WindowsSetup
            ? _installDirectory
            : Path.GetDirectoryName(_installDirectory)!);
    }

    /// <summary>
    /// Returns the raw text of the main sources file and of every .list or .sources file in the
    /// drop-in folder. Missing files are skipped, and unreadable ones are logged at debug level and
    /// skipped.
    /// </summary>
    private List<string> ReadAptSources()
    {
        var paths = new List<string> { "/etc/apt/sources.list" };
        if (Directory.Exists("/etc/apt/sources.list.d"))
        {
            paths.AddRange(Directory.EnumerateFiles("/etc/apt/sources.list.d")
                .Where(x => x.EndsWith(".list") || x.EndsWith(".sources")));
        }

        var contents = new List<string>();
        foreach (var path in paths)
        {
            try
            {
                if (File.Exists(path))
                {
                    contents.Add(File.ReadAllText(path));
                }
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                LogHelpers.LogCaught(_logger, ex, LogLevel.Debug);
            }
        }

        return contents;
    }

    /// <summary>
    /// The probe name includes the process id, so two running instances do not collide. A null
    /// result means the folder accepted a create and a delete.
    /// </summary>
    private string? GetWriteProblem(string folder)
    {
        try
        {
            var probe = Path.Combine(folder, $".{ExecutableName}.write-test-{Environment.ProcessId}");
            File.WriteAllBytes(probe, []);
            File.Delete(probe);
            return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            LogHelpers.LogCaught(_logger, ex, LogLevel.Warning);
            return ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateNotWritable, folder);
        }
    }

    /// <summary>
    /// Headers are read first so the body streams straight to disk. The SHA-256 of the written
    /// bytes is returned for the caller's digest check. Without Content-Length, the asset's
    /// declared size is used for the cap and for progress.
    /// </summary>
    private async Task<byte[]> DownloadFileAsync(AppReleaseAssetDto asset, string path,
        IProgress<double>? progress, CancellationToken cancellationToken)
    {
        using var response = await _http.GetAsync(asset.DownloadUrl, HttpCompletionOption.ResponseHeadersRead,
            cancellationToken);
        response.EnsureSuccessStatusCode();

        var length = response.Content.Headers.ContentLength ?? asset.Size;
        if (length > MaxDownloadSize)
        {
            throw new InvalidOperationException("The update download is unexpectedly large.");
        }

        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var target = File.Create(path);
        var buffer = new byte[81920];
        long total = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            total += read;
            // The running total is checked again because the advertised length may be missing or
            // smaller than the data actually sent.
            if (total > MaxDownloadSize)
            {
                throw new InvalidOperationException("The update download is unexpectedly large.");
            }

            hash.AppendData(buffer, 0, read);
            await target.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            // Progress is reported only for a known positive length and is capped at 1. For
            // example, 40 MiB of 100 MiB reports 0.4.
            if (length > 0)
            {
                progress?.Report(Math.Min(1, (double)total / length));
            }
        }

        return hash.GetHashAndReset();
    }

    /// <summary>
    /// Only the first value of a repeated header is used; a missing header gives null.
    /// </summary>
    private static string? HeaderValue(HttpResponseMessage response, string name)
    {
        return response.Headers.TryGetValues(name, out var values) ? values.FirstOrDefault() : null;
    }

    private static UpdateRateLimitedException RateLimited(DateTimeOffset until)
    {
        // The message shows the deadline as local HH:mm, while the exception also carries the
        // exact instant.
        return new UpdateRateLimitedException(ValidationExtensions.GetValidationMessage(UpdateValidationCodes.UpdateRateLimited, until.ToLocalTime().ToString("HH:mm")), until);
    }

    /// <summary>
    /// "tag_name", "html_url" and each asset's name, URL and size are required, and GetProperty
    /// throws if they are absent. "published_at" and "body" are read only when they are strings,
    /// and a missing "digest" becomes null.
    /// </summary>
    private static AppReleaseDto ReadRelease(JsonElement release)
    {
        return new AppReleaseDto
        {
            Tag = release.GetProperty("tag_name").GetString() ?? string.Empty,
            PageUrl = release.GetProperty("html_url").GetString() ?? string.Empty,
            PublishedAt = release.TryGetProperty("published_at", out var publishedAt) &&
                          publishedAt.ValueKind == JsonValueKind.String
                ? publishedAt.GetDateTimeOffset()
                : null,
            Body = release.TryGetProperty("body", out var body) && body.ValueKind == JsonValueKind.String
                ? body.GetString() ?? string.Empty
                : string.Empty,
            Assets = release.GetProperty("assets").EnumerateArray().Select(x => new AppReleaseAssetDto
            {
                Name = x.GetProperty("name").GetString() ?? string.Empty,
                DownloadUrl = x.GetProperty("browser_download_url").GetString() ?? string.Empty,
                Size = x.GetProperty("size").GetInt64(),
                Digest = x.TryGetProperty("digest", out var digest) ? digest.GetString() : null
            }).ToList()
        };
    }


    private static HttpClient CreateHttpClient(HttpMessageHandler handler, ILogger logger)
    {
        // Every request goes through the logging handler wrapper and carries a fixed User-Agent
        // and the configured update timeout.
        return new HttpClient(LoggingHttpHandler.Wrap(handler, logger))
        {
            Timeout = AppConstants.UpdateDownloadTimeout,
            DefaultRequestHeaders = { UserAgent = { new ProductInfoHeaderValue("LimitlessWorkstation", "1.0") } }
        };
    }
}
