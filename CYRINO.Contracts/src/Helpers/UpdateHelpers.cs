using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Updates;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class UpdateHelpers
{
    /// <summary>
    /// Trims whitespace and any run of leading v or V, then drops build metadata after '+': "
    /// v1.2.3-beta+abc" becomes "1.2.3-beta".
    /// </summary>
    public static string NormalizeVersion(string version) =>
        version.Trim().TrimStart('v', 'V').Split('+')[0];

    /// <summary>
    /// A null comparison is not greater than zero, so an unparseable version is never newer.
    /// </summary>
    public static bool IsNewer(string candidate, string current) =>
        Compare(candidate, current) > 0;

    /// <returns>
    /// Positive when <paramref name="left"/> is newer than
    /// <paramref name="right"/>, negative when older, zero when equal —
    /// or <c>null</c> when either isn't a version.
    /// </returns>
    public static int? Compare(string left, string right)
    {
        // Both sides must parse; one bad version makes the whole result null.
        if (Parse(left) is not (var a, var pre1) ||
            Parse(right) is not (var b, var pre2))
            return null;

        // The numeric parts decide first; prerelease tags only break ties.
        var numeric = a.CompareTo(b);

        if (numeric != 0)
            return numeric;

        // A release outranks its own prereleases; two prereleases
        // order by their tag.
        return (pre1, pre2) switch
        {
            (null, null) => 0,
            (null, not null) => 1,
            (not null, null) => -1,
            _ => string.CompareOrdinal(pre1, pre2)
        };
    }

    /// <summary>
    /// The first match in input order wins. It is null when no asset has both the fixed name prefix
    /// and the suffix, each compared without case.
    /// </summary>
    public static AppReleaseAssetDto? SelectAsset(IEnumerable<AppReleaseAssetDto> assets, string suffix) =>
        assets.FirstOrDefault(x =>
            x.Name.StartsWith(
                "TradeDesk-",
                StringComparison.OrdinalIgnoreCase) &&
            x.Name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// On Windows only the setup marker decides. Elsewhere AppImage needs both paths set and the
    /// install directory under the mount; failing that, the package marker picks Package over
    /// Archive.
    /// </summary>
    public static AppInstallKind GetInstallKind(
        string? appImagePath,
        string? appImageMountDirectory,
        string installDirectory,
        bool hasPackageMarker,
        bool isWindows,
        bool hasSetupMarker)
    {
        if (isWindows)
            return hasSetupMarker
                ? AppInstallKind.WindowsSetup
                : AppInstallKind.WindowsPortable;

        return !string.IsNullOrEmpty(appImagePath) &&
            !string.IsNullOrEmpty(appImageMountDirectory) &&
            IsInside(installDirectory, appImageMountDirectory)
                ? AppInstallKind.AppImage
                : hasPackageMarker
                    ? AppInstallKind.Package
                    : AppInstallKind.Archive;
    }

    /// <summary>
    /// Whether any live line of the sources files names the repository;
    /// commented-out entries don't count.
    /// </summary>
    public static bool IsAptRepositoryConfigured(IEnumerable<string> sourceFiles) =>
        sourceFiles
            .SelectMany(x => x.Split('\n'))
            .Select(x => x.Trim())
            .Any(x => !x.StartsWith('#') &&
                (x.Contains("updates.example/apt", StringComparison.OrdinalIgnoreCase) ||
                    x.Contains("mirror.updates.example/apt", StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Package and Archive share the tarball suffix through the default arm.
    /// </summary>
    public static string GetAssetSuffix(AppInstallKind kind) =>
        kind switch
        {
            AppInstallKind.AppImage => "-x86_64.AppImage",
            AppInstallKind.WindowsSetup => "-win-x64-setup.exe",
            AppInstallKind.WindowsPortable => "-win-x64.zip",
            _ => "-linux-x64.tar.gz"
        };

    /// <summary>
    /// True only when both the file name and its directory match the install location. Case is
    /// ignored only on Windows, where ".exe" is also appended.
    /// </summary>
    public static bool IsReleaseLauncher(
        string? processPath,
        string installDirectory,
        string executableName,
        bool isWindows)
    {
        if (string.IsNullOrEmpty(processPath))
            return false;

        var comparison = isWindows
            ? StringComparison.OrdinalIgnoreCase
            : StringComparison.Ordinal;

        var file = isWindows
            ? executableName + ".exe"
            : executableName;

        return string.Equals(
            Path.GetFileName(processPath),
            file,
            comparison) &&
            string.Equals(
                Path.TrimEndingDirectorySeparator(
                    Path.GetDirectoryName(processPath) ?? ""),
                Path.TrimEndingDirectorySeparator(installDirectory),
                comparison);
    }

    public static IReadOnlyList<string> GetWindowsSetupArguments(
        int processId,
        string logPath) =>
        [
            "/VERYSILENT",
            "/SUPPRESSMSGBOXES",
            "/NORESTART",
            "/SP-",
            $"/WAITPID={processId}",
            "/RESTARTAPP=1",
            $"/LOG={logPath}"
        ];

    /// <summary>
    /// The appended separator keeps a sibling like "/opt/app2" from counting as inside "/opt/app".
    /// The comparison is ordinal, so case must match.
    /// </summary>
    public static bool IsInside(string path, string directory)
    {
        var root = Path.TrimEndingDirectorySeparator(directory);
        var candidate = Path.TrimEndingDirectorySeparator(path);

        return candidate == root ||
            candidate.StartsWith(
                root + Path.DirectorySeparatorChar,
                StringComparison.Ordinal);
    }

    /// <summary>
    /// Matches "-dev" anywhere in the string, in any case.
    /// </summary>
    public static bool IsDevVersion(string version) =>
        version.Contains("-dev", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Whether the downloaded bytes match the digest GitHub publishes for
    /// the asset. A missing digest has nothing to check against and
    /// matches, so an old release or a format change never blocks an
    /// update; a present one that differs is corruption or tampering.
    /// </summary>
    public static bool MatchesDigest(string? digest, byte[] sha256) =>
        digest is null ||
        !digest.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(
            digest["sha256:".Length..],
            Convert.ToHexString(sha256),
            StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Classifies a GitHub API failure as rate limiting and the moment to
    /// retry, or null for anything else — including a 403 that is really a
    /// permissions problem.
    /// </summary>
    /// <param name="statusCode">
    /// The response status: <c>403 Forbidden</c> is what GitHub sends for
    /// its primary limit, <c>429 Too Many Requests</c> for its secondary
    /// one, and both should back off on the same terms.
    /// </param>
    /// <param name="remaining">
    /// The <c>X-RateLimit-Remaining</c> allowance. Zero means the window is
    /// spent, which is what tells a 403 limit apart from a permissions one.
    /// </param>
    /// <param name="reset">
    /// The <c>X-RateLimit-Reset</c> header: the Unix second the window ends,
    /// or null when absent — then, as when it is unparseable, the
    /// update-check interval applies.
    /// </param>
    /// <param name="retryAfter">
    /// GitHub's retry-after wait, which takes precedence over the reset
    /// header. Negative values clamp to the moment the response arrived.
    /// </param>
    /// <param name="now">
    /// The moment the response arrived, so a reset already in the past
    /// never produces a retry time that has already passed.
    /// </param>
    public static DateTimeOffset? GetRateLimitRetryAt(
        int statusCode,
        string? remaining,
        string? reset,
        TimeSpan? retryAfter,
        DateTimeOffset now)
    {
        // No other status is ever treated as rate limiting.
        if (statusCode is not (403 or 429))
            return null;

        // A retry wait wins even when the remaining allowance isn't zero.
        if (retryAfter is { } wait)
            return now + (wait > TimeSpan.Zero
                ? wait
                : TimeSpan.Zero);

        // The reset header is present on successful responses too, so its
        // presence alone says nothing; only an exhausted primary allowance
        // is known to be the limit speaking.
        if (remaining?.Trim() == "0")
            return long.TryParse(reset, out var resetAt) &&
                    resetAt > 0 &&
                    resetAt <= DateTimeOffset.MaxValue.ToUnixTimeSeconds() &&
                    DateTimeOffset.FromUnixTimeSeconds(resetAt) is var retryAt &&
                    retryAt > now
                        ? retryAt
                        : now + AppConstants.UpdateCheckInterval;

        // A 429 without usable headers still backs off for the check interval. A 403 with
        // allowance left or unreported is not a limit and gets null.
        return statusCode == 429
            ? now + AppConstants.UpdateCheckInterval
            : null;
    }

    /// <summary>
    /// The latest tag is normalized, and null when there is no release; the current version passes
    /// through unchanged.
    /// </summary>
    public static UpdateStatusDto CreateStatus(
        UpdateState state,
        string currentVersion,
        AppReleaseDto? latest,
        string? cannotInstallReason,
        double? progress = null,
        string? error = null) =>
        new()
        {
            State = state,
            CurrentVersion = currentVersion,
            LatestVersion = latest is null
                ? null
                : NormalizeVersion(latest.Tag),
            ReleasePageUrl = latest?.PageUrl,
            CannotInstallReason = cannotInstallReason,
            Progress = progress,
            Error = error
        };

    private static (Version Version, string? Prerelease)? Parse(string version)
    {
        var normalized = NormalizeVersion(version);
        var split = normalized.IndexOf('-');
        var core = split < 0 ? normalized : normalized[..split];
        // Everything after the first '-' is the prerelease tag. A trailing '-' gives an empty tag,
        // which still ranks below the release.
        var prerelease = split < 0 ? null : normalized[(split + 1)..];
        // Version.TryParse needs at least two parts, so a bare "5" becomes "5.0".
        var parsed = Version.TryParse(
            core.Count(x => x == '.') == 0
                ? $"{core}.0"
                : core,
            out var numeric);

        return !parsed
            ? null
            : (new Version(
                numeric!.Major,
                numeric.Minor,
                Math.Max(0, numeric.Build)), prerelease);
    }
}
