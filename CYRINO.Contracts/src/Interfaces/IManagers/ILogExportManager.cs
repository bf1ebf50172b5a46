/*
 * Makes the app's logs available for export, either as one text result or written into a stream
 * the caller supplies.
 */
namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ILogExportManager
{
    string GetLogsDirectory();

    string GetExportFileName();

    IReadOnlyList<string> GetSummary();

    Task<string> GetExportTextAsync(CancellationToken cancellationToken = default);

    Task ExportAsync(Stream destination, CancellationToken cancellationToken = default);

}
