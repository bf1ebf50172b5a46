/*
 * Contract for a processor count and a process reading that can be null.
 */
using CYRINO.Contracts.Dtos.Telemetry;

namespace CYRINO.Contracts.Interfaces.IProcesses;

public interface ITelemetryProcessReader
{
    int ProcessorCount { get; }
    TelemetryProcessReadingDto? Read();
}
