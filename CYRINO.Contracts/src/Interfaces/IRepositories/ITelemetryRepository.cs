/*
 * Contract that appends a line with a time, exposes a directory, and closes.
 */
namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ITelemetryRepository
{
    string Directory { get; }
    void Append(string line, DateTimeOffset time);
    void Close();
}
