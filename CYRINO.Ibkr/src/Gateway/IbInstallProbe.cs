using CYRINO.Contracts.Interfaces.IProcesses;

namespace CYRINO.Ibkr.Gateway;

/// <summary>Reads the file system for IB Gateway installs: names only, nothing when a folder is missing.</summary>
public sealed class IbInstallProbe : IIbInstallProbe
{
    public IEnumerable<string> GetDirectoryNames(string path) =>
        Directory.Exists(path) ? Directory.GetDirectories(path).Select(Path.GetFileName).OfType<string>().ToList() : [];

    public IReadOnlyList<string> GetFileNames(string path) =>
        Directory.Exists(path) ? Directory.GetFiles(path).Select(Path.GetFileName).OfType<string>().ToList() : [];

    public bool FileExists(string path) => File.Exists(path);
}
