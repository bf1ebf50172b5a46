/*
 * Locates an installed gateway and its launcher by probing the file system only through
 * IIbInstallProbe. Candidate roots are picked per OS. A root counts as an install when it has
 * three- or four-digit version folders under "ibgateway", or child folders named "IB Gateway X.Y".
 * A user-chosen path is first walked up to such a root. FindLauncher then looks for a launcher
 * under ibgateway/version, and if none is found it searches the matching app folder's .app
 * bundles.
 */
using System.Text.RegularExpressions;
using CYRINO.Contracts.Dtos.Gateway;
using CYRINO.Contracts.Interfaces.IProcesses;

namespace CYRINO.Contracts.Helpers;

public static partial class GatewayInstallHelpers
{
    public static IReadOnlyList<string> GetGatewayCandidates(string home, bool isWindows)
    {
        return isWindows
            ? [@"C:\Jts", Path.Combine(home, "Jts")]
            : [Path.Combine(home, "Jts"), Path.Combine(home, "Applications"), "/Applications"];
    }

    public static IReadOnlyList<string> GetGatewayVersions(IIbInstallProbe probe, string root)
    {
        // Version folders must be exactly three or four digits, so names like "1019" or "981"
        // qualify and any other folder is ignored.
        List<string> versions = probe.GetDirectoryNames(Path.Combine(root, "ibgateway"))
            .Where(x => VersionRegex().IsMatch(x))
            .ToList();
        // An app folder named "IB Gateway 10.30" adds the version "1030" by joining its two number
        // groups without the dot.
        versions.AddRange(probe.GetDirectoryNames(root)
            .Select(x => MacAppRegex().Match(x))
            .Where(x => x.Success)
            .Select(x => x.Groups[1].Value + x.Groups[2].Value));
        return versions
            .Distinct()
            .OrderByDescending(int.Parse)
            .ToList();
    }

    public static GatewayInstallDto? ResolveGatewayPath(IIbInstallProbe probe, string selected)
    {
        if (string.IsNullOrWhiteSpace(selected))
        {
            return null;
        }
        // Trailing separators are trimmed first, because otherwise GetFileName would return an
        // empty name and none of the folder-name checks below could match.
        string path = Path.TrimEndingDirectorySeparator(selected.Trim());
        string name = Path.GetFileName(path);
        string? parent = Path.GetDirectoryName(path);
        // A path to a version folder climbs two levels: ".../Jts/ibgateway/1019" resolves to
        // ".../Jts".
        if (parent is not null && VersionRegex().IsMatch(name) && Path.GetFileName(parent) == "ibgateway")
        {
            path = Path.GetDirectoryName(parent) ?? path;
        }
        else if (parent is not null && (name == "ibgateway" || MacAppRegex().IsMatch(name)))
        {
            // A path that points at the "ibgateway" folder or at an "IB Gateway X.Y" folder
            // resolves to its parent.
            path = parent;
        }
        IReadOnlyList<string> versions = GetGatewayVersions(probe, path);
        // A path that resolves to a folder with no recognisable versions yields null rather than
        // an empty install.
        return versions.Count == 0 ? null : new GatewayInstallDto { GatewayPath = path, GatewayVersions = versions };
    }

    public static GatewayInstallDto? FindGateway(IIbInstallProbe probe, IReadOnlyList<string> candidates)
    {
        // Candidates are tried in order and the first one that resolves wins, so on Windows
        // "C:\Jts" is preferred over the home folder.
        foreach (string candidate in candidates)
        {
            if (ResolveGatewayPath(probe, candidate) is { } found)
            {
                return found;
            }
        }
        return null;
    }

    public static IReadOnlyList<string> GetLauncherNames(bool isWindows)
    {
        return isWindows ? ["ibgateway.exe"] : ["ibgateway", "ibgateway1"];
    }

    public static string? FindLauncher(IIbInstallProbe probe, string gatewayPath, string version, bool isWindows)
    {
        string installPath = Path.Combine(gatewayPath, "ibgateway", version);
        foreach (string launcherName in GetLauncherNames(isWindows))
        {
            string launcherPath = Path.Combine(installPath, launcherName);
            if (probe.FileExists(launcherPath))
            {
                return launcherPath;
            }
        }
        // This is the fallback when no plain launcher file exists. It only considers app folders
        // whose joined version equals the requested one.
        foreach (string appName in probe.GetDirectoryNames(gatewayPath))
        {
            Match match = MacAppRegex().Match(appName);
            if (!match.Success || match.Groups[1].Value + match.Groups[2].Value != version)
            {
                continue;
            }
            string appPath = Path.Combine(gatewayPath, appName);
            foreach (string app in probe.GetDirectoryNames(appPath).Where(x => x.EndsWith(".app", StringComparison.OrdinalIgnoreCase)).Order())
            {
                string binPath = Path.Combine(appPath, app, "Contents", "MacOS");
                IReadOnlyList<string> binaries = probe.GetFileNames(binPath);
                // Within a bundle's Contents/MacOS, the executable chosen is, in order: the one
                // named like the bundle, then "JavaApplicationStub", then the alphabetically first
                // file.
                string? binary = binaries.FirstOrDefault(x => x == Path.GetFileNameWithoutExtension(app))
                    ?? binaries.FirstOrDefault(x => x == "JavaApplicationStub")
                    ?? binaries.Order().FirstOrDefault();
                if (binary is not null)
                {
                    return Path.Combine(binPath, binary);
                }
            }
        }
        return null;
    }

    [GeneratedRegex(@"^\d{3,4}$")]
    private static partial Regex VersionRegex();

    [GeneratedRegex(@"^IB Gateway (\d+)\.(\d+)$")]
    private static partial Regex MacAppRegex();
}
