/*
 * Shapes process telemetry. Each sample carries CPU, memory, GC, lock, thread-pool and
 * UI-responsiveness readings, plus per-source timing rows and named gauges. A spike record gives
 * its episode number, the start and size of its sampling window, its reasons, and the top sources
 * ranked by time and by count. An episode groups spikes between a start and an end time, together
 * with its peak reasons. TelemetrySourceDto is the shared row for a named source, and
 * TelemetryUiStatsDto keeps raw probe totals beside the counts.
 */
namespace CYRINO.Contracts.Dtos.Telemetry;

public class TelemetrySampleDto
{
    public DateTimeOffset Time { get; set; }
    public double IntervalMs { get; set; }
    public double CpuPercent { get; set; }
    public double CpuCores { get; set; }
    public double WorkingSetMb { get; set; }
    public double PrivateMb { get; set; }
    public double GcHeapMb { get; set; }
    public double AllocMbPerSecond { get; set; }
    public int Gen0 { get; set; }
    public int Gen1 { get; set; }
    public int Gen2 { get; set; }
    public double GcPauseMs { get; set; }
    public long LockContentions { get; set; }
    public int Threads { get; set; }
    public int ThreadPoolThreads { get; set; }
    public long ThreadPoolQueue { get; set; }
    public double UiLatencyMaxMs { get; set; }
    public double UiLatencyAvgMs { get; set; }
    public double UiBackgroundMaxMs { get; set; }
    public double UiBackgroundAvgMs { get; set; }
    public int UiStalls { get; set; }
    public double UiStallMaxMs { get; set; }
    public double UiPendingMs { get; set; }
    /// <summary>
    /// Both collections start empty rather than null, so readers can enumerate them without a null
    /// check.
    /// </summary>
    public List<TelemetrySourceDto> Sources { get; set; } = [];
    public Dictionary<string, double> Gauges { get; set; } = [];
}

public class TelemetrySpikeDto
{
    public DateTimeOffset Time { get; set; }
    public int Episode { get; set; }
    /// <summary>
    /// True when this spike is the first of the episode numbered by Episode.
    /// </summary>
    public bool EpisodeStart { get; set; }
    public DateTimeOffset WindowStart { get; set; }
    public int WindowSamples { get; set; }
    public List<TelemetrySpikeReasonDto> Reasons { get; set; } = [];
    /// <summary>
    /// Two rankings of the same source rows: one by accumulated time, one by how often each source
    /// ran.
    /// </summary>
    public List<TelemetrySourceDto> TopByTime { get; set; } = [];
    public List<TelemetrySourceDto> TopByCount { get; set; } = [];
}

public class TelemetrySpikeEpisodeDto
{
    public int Episode { get; set; }
    public DateTimeOffset Start { get; set; }
    public DateTimeOffset End { get; set; }
    public List<TelemetrySpikeReasonDto> Peaks { get; set; } = [];
    public List<TelemetrySpikeDto> Spikes { get; set; } = [];
}

public class TelemetrySourceDto
{
    public string Name { get; set; } = string.Empty;
    public long Count { get; set; }
    public double TotalMs { get; set; }
    public double MaxMs { get; set; }
}

public class TelemetryUiStatsDto
{
    public int Probes { get; set; }
    public double MaxLatencyMs { get; set; }
    /// <summary>
    /// The total is kept with the count, so an average is TotalLatencyMs divided by Probes. For
    /// example, 45 ms over 3 probes gives 15 ms; with zero probes there is nothing to divide.
    /// </summary>
    public double TotalLatencyMs { get; set; }
    public int BackgroundProbes { get; set; }
    public double BackgroundMaxLatencyMs { get; set; }
    public double BackgroundTotalLatencyMs { get; set; }
    public int Stalls { get; set; }
    public double StallMaxMs { get; set; }
    public double StallTotalMs { get; set; }
    public double PendingMs { get; set; }
}
