/*
 * Contract for counters that can be switched on and off: increment or time a source, set or adjust
 * named gauges, drain per-source readings and read the gauges.
 */
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Telemetry;

namespace CYRINO.Contracts.Interfaces.ITelemetry;

public interface ITelemetryCounters
{
    bool IsEnabled { get; set; }
    void Increment(string source, long count = 1);
    void Measure(string source, TimeSpan elapsed);
    TelemetryScope Time(string source);
    void SetGauge(string name, double value);
    void AdjustGauge(string name, double delta);
    IReadOnlyList<TelemetrySourceDto> Drain();
    IReadOnlyDictionary<string, double> GetGauges();
}
