namespace CYRINO.Contracts.Dtos.Telemetry;

// The "start"/"stop" record of a telemetry run.
public class TelemetryRunDto
{
    public DateTimeOffset Time { get; set; }
    public string Version { get; set; } = string.Empty;
    public int ProcessId { get; set; }
    public int Cores { get; set; }
    public string Os { get; set; } = string.Empty;
    public string Runtime { get; set; } = string.Empty;
    public double IntervalMs { get; set; }
    public bool Detailed { get; set; }
}

// One parsed line of a telemetry file; exactly one of Run, Sample and Spike is set.
public class TelemetryRecordDto
{
    public string? Type { get; set; }
    public DateTimeOffset Time { get; set; }
    public TelemetryRunDto? Run { get; set; }
    public TelemetrySampleDto? Sample { get; set; }
    public TelemetrySpikeDto? Spike { get; set; }
    public string Raw { get; set; } = string.Empty;
}

public class TelemetrySpikeReasonDto
{
    public string Metric { get; set; } = string.Empty;
    public double Value { get; set; }
    public double Threshold { get; set; }
}

// Raw process counters read once per sample; samples are the differences of two readings.
public class TelemetryProcessReadingDto
{
    public TimeSpan TotalProcessorTime { get; set; }
    public long TotalAllocatedBytes { get; set; }
    public int Gen0Collections { get; set; }
    public int Gen1Collections { get; set; }
    public int Gen2Collections { get; set; }
    public TimeSpan TotalGcPause { get; set; }
    public long LockContentions { get; set; }
    public long WorkingSetBytes { get; set; }
    public long PrivateBytes { get; set; }
    public long GcHeapBytes { get; set; }
    public int Threads { get; set; }
    public int ThreadPoolThreads { get; set; }
    public long ThreadPoolPendingItems { get; set; }
}
