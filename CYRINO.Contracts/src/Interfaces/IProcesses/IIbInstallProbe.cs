/*
 * Contract for directory names, file names and file existence at a path.
 */
namespace CYRINO.Contracts.Interfaces.IProcesses;

public interface IIbInstallProbe
{
    IEnumerable<string> GetDirectoryNames(string path);
    IReadOnlyList<string> GetFileNames(string path);
    bool FileExists(string path);
}
