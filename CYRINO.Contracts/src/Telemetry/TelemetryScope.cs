using System.Diagnostics;

namespace CYRINO.Contracts.Telemetry;

/// <summary>Records the scope's lifetime; disposal is the only thing to remember, so a using
/// declaration at the top of a method times the whole method.</summary>
public readonly struct TelemetryScope(TelemetryCounters counters, string source, long started) : IDisposable
{
    /// <inheritdoc />
    public void Dispose() => counters.Measure(source, Stopwatch.GetElapsedTime(started));
}
