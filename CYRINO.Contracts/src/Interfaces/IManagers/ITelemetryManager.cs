/*
 * Contract for telemetry: configure or stop it, take a sample that can be null, report UI probes
 * as posted and as run with their latency, get its directory, and open a viewer with a bool
 * result.
 */
using CYRINO.Contracts.Dtos.Telemetry;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ITelemetryManager
{
    bool IsRunning { get; }
    TimeSpan UiProbeInterval { get; }
    void Configure(bool enabled, bool detailed);
    void Stop();
    TelemetrySampleDto? Sample();
    void ReportUiProbePosted(bool background, long timestamp);
    void ReportUiProbeRan(bool background, TimeSpan latency);
    string GetTelemetryDirectory();
    bool OpenViewer();
}
