/*
 * Turns two cumulative process readings into one rounded telemetry sample, ranks and merges the
 * busiest sources, flags spikes against fixed thresholds, and formats the results for logs and
 * file names. ComputeSample subtracts the previous reading from the current one, clamping each
 * delta at zero, and divides by the elapsed seconds. SortSources, GetTopByTime and GetTopByCount
 * supply the orderings that SelectTopSources and BuildSpike rely on. DetectSpike yields the
 * reasons that BuildSpike stores next to the sources summed over a window of samples, and the
 * Describe methods render a spike as text.
 */
using System.Globalization;
using CYRINO.Contracts.Dtos.Telemetry;

namespace CYRINO.Contracts.Helpers;

public static class TelemetryHelpers
{
    /// <summary>
    /// Bytes per mebibyte, the divisor for every MB figure.
    /// </summary>
    const double Mb = 1024D * 1024D;

    public static TelemetrySampleDto ComputeSample(
        TelemetryProcessReadingDto previous,
        TelemetryProcessReadingDto current,
        TimeSpan elapsed,
        int cores,
        TelemetryUiStatsDto ui,
        IReadOnlyList<TelemetrySourceDto> sources,
        IReadOnlyDictionary<string, double> gauges,
        DateTimeOffset time,
        bool detailed)
    {
        // A 1 ms floor keeps the per-second rates from dividing by zero when elapsed is zero or
        // negative.
        var seconds = Math.Max(elapsed.TotalSeconds, 0.001D);
        // Deltas are clamped at zero, so a counter that reads lower than before never yields a
        // negative rate.
        var cpuSeconds = Math.Max(0D, (current.TotalProcessorTime - previous.TotalProcessorTime).TotalSeconds);
        var allocDelta = Math.Max(0L, current.TotalAllocatedBytes - previous.TotalAllocatedBytes);
        var topSources = SortSources(sources);
        // A still-pending UI probe counts toward the max, so a stall that has not finished yet
        // still shows up.
        var uiMax = Math.Max(ui.MaxLatencyMs, ui.PendingMs);

        // Worked example: 2 s of CPU over a 1 s interval on 4 cores gives CpuCores 2 and
        // CpuPercent 50. A core count of zero is treated as 1.
        return new TelemetrySampleDto
        {
            Time = time,
            IntervalMs = Round(elapsed.TotalMilliseconds, 0),
            CpuPercent = Round(cpuSeconds / seconds / Math.Max(cores, 1) * 100D, 1),
            CpuCores = Round(cpuSeconds / seconds, 2),
            WorkingSetMb = Round(current.WorkingSetBytes / Mb, 1),
            PrivateMb = Round(current.PrivateBytes / Mb, 1),
            GcHeapMb = Round(current.GcHeapBytes / Mb, 1),
            AllocMbPerSecond = Round(allocDelta / Mb / seconds, 2),
            Gen0 = Math.Max(0, current.Gen0Collections - previous.Gen0Collections),
            Gen1 = Math.Max(0, current.Gen1Collections - previous.Gen1Collections),
            Gen2 = Math.Max(0, current.Gen2Collections - previous.Gen2Collections),
            GcPauseMs = Round(Math.Max(0D, (current.TotalGcPause - previous.TotalGcPause).TotalMilliseconds), 1),
            LockContentions = Math.Max(0L, current.LockContentions - previous.LockContentions),
            Threads = current.Threads,
            ThreadPoolThreads = current.ThreadPoolThreads,
            ThreadPoolQueue = current.ThreadPoolPendingItems,
            UiLatencyMaxMs = Round(uiMax, 1),
            UiLatencyAvgMs = Round(ui.Probes == 0 ? 0D : ui.TotalLatencyMs / ui.Probes, 1),
            UiBackgroundMaxMs = Round(ui.BackgroundMaxLatencyMs, 1),
            UiBackgroundAvgMs = Round(ui.BackgroundProbes == 0 ? 0D : ui.BackgroundTotalLatencyMs / ui.BackgroundProbes, 1),
            UiStalls = ui.Stalls,
            UiStallMaxMs = Round(ui.StallMaxMs, 1),
            UiPendingMs = Round(ui.PendingMs, 1),
            Sources = Rounded(detailed ? topSources : SelectTopSources(topSources, 8)),
            Gauges = gauges.OrderBy(x => x.Key, StringComparer.Ordinal).ToDictionary(x => x.Key, x => x.Value),
        };
    }

    /// <summary>
    /// Sorts by total time descending, then by count descending, then by ordinal name, so ties
    /// always come out in the same order.
    /// </summary>
    public static List<TelemetrySourceDto> SortSources(IEnumerable<TelemetrySourceDto> sources)
        => sources.OrderByDescending(x => x.TotalMs).ThenByDescending(x => x.Count).ThenBy(x => x.Name, StringComparer.Ordinal).ToList();

    /// <summary>
    /// Takes the union of the top entries by time and by count, deduplicated by name, keeping the
    /// first (time-ranked) entry. The result therefore holds at most twice count entries, and
    /// sources with zero time and zero count drop out.
    /// </summary>
    public static List<TelemetrySourceDto> SelectTopSources(IReadOnlyList<TelemetrySourceDto> sources, int count)
        => SortSources(GetTopByTime(sources, count).Concat(GetTopByCount(sources, count))
            .DistinctBy(x => x.Name, StringComparer.Ordinal));

    /// <summary>
    /// Sources with no recorded time are excluded before ranking.
    /// </summary>
    public static List<TelemetrySourceDto> GetTopByTime(IEnumerable<TelemetrySourceDto> sources, int count)
        => sources.Where(x => x.TotalMs > 0D).OrderByDescending(x => x.TotalMs).ThenBy(x => x.Name, StringComparer.Ordinal)
            .Take(count).ToList();

    public static List<TelemetrySourceDto> GetTopByCount(IEnumerable<TelemetrySourceDto> sources, int count)
        => sources.Where(x => x.Count > 0).OrderByDescending(x => x.Count).ThenBy(x => x.Name, StringComparer.Ordinal)
            .Take(count).ToList();

    /// <summary>
    /// Merges per-interval source lists by name: counts and times add up, and the max keeps the
    /// largest. Fresh total objects are built, so the input entries are not changed.
    /// </summary>
    public static List<TelemetrySourceDto> SumSources(IEnumerable<IEnumerable<TelemetrySourceDto>> intervals)
    {
        var totals = new Dictionary<string, TelemetrySourceDto>(StringComparer.Ordinal);
        foreach (var source in intervals.SelectMany(x => x))
        {
            if (!totals.TryGetValue(source.Name, out var total)) totals[source.Name] = total = new TelemetrySourceDto { Name = source.Name };
            total.Count += source.Count;
            total.TotalMs += source.TotalMs;
            total.MaxMs = Math.Max(total.MaxMs, source.MaxMs);
        }
        return SortSources(totals.Values);
    }

    /// <summary>
    /// One sample can trip several reasons at once. Each check is inclusive, so a value equal to
    /// its threshold counts. The CPU check compares cores in use, not percent.
    /// </summary>
    public static List<TelemetrySpikeReasonDto> DetectSpike(TelemetrySampleDto sample)
    {
        var reasons = new List<TelemetrySpikeReasonDto>();
        void Check(string metric, double value, double threshold) { if (value >= threshold) reasons.Add(new TelemetrySpikeReasonDto { Metric = metric, Value = value, Threshold = threshold }); }
        Check("cpu", sample.CpuCores, 1.5D);
        Check("uiLatency", sample.UiLatencyMaxMs, 200D);
        Check("gcPause", sample.GcPauseMs, 100D);
        Check("allocRate", sample.AllocMbPerSecond, 256D);
        return reasons;
    }

    /// <summary>
    /// The window must not be empty, because its first and last elements are indexed. WindowStart
    /// treats each sample time as the end of its interval. For example, a first sample at t=5 s
    /// with a 1000 ms interval starts the window at t=4 s.
    /// </summary>
    public static TelemetrySpikeDto BuildSpike(IReadOnlyList<(TelemetrySampleDto Sample, IReadOnlyList<TelemetrySourceDto> Sources)> window, List<TelemetrySpikeReasonDto> reasons, int episode, bool episodeStart)
    {
        var summed = SumSources(window.Select(x => x.Sources));
        return new TelemetrySpikeDto
        {
            Time = window[^1].Sample.Time,
            Episode = episode,
            EpisodeStart = episodeStart,
            Reasons = reasons,
            WindowStart = window[0].Sample.Time - TimeSpan.FromMilliseconds(window[0].Sample.IntervalMs),
            WindowSamples = window.Count,
            TopByTime = Rounded(GetTopByTime(summed, 12)),
            TopByCount = Rounded(GetTopByCount(summed, 12)),
        };
    }

    /// <summary>
    /// Each reason reads like "cpu 1.8 cores ≥ 1.5", with at most two decimals and invariant
    /// formatting.
    /// </summary>
    public static string DescribeReasons(IEnumerable<TelemetrySpikeReasonDto> reasons)
        => string.Join(", ", reasons.Select(x => FormattableString.Invariant($"{x.Metric} {x.Value:0.##} {GetUnit(x.Metric)} ≥ {x.Threshold:0.##}")));

    /// <summary>
    /// Shows the first count entries of each list, and an empty list becomes a dash.
    /// </summary>
    public static string DescribeTopSources(TelemetrySpikeDto spike, int count = 5)
        => "time: " + JoinOrDash(spike.TopByTime.Take(count).Select(x => FormattableString.Invariant($"{x.Name} {x.TotalMs:0} ms/{x.Count}")))
            + "; count: " + JoinOrDash(spike.TopByCount.Take(count).Select(x => FormattableString.Invariant($"{x.Name} ×{x.Count}")));

    internal static string JoinOrDash(IEnumerable<string> parts) => parts.Any() ? string.Join(", ", parts) : "-";

    /// <summary>
    /// Any other metric, including uiLatency and gcPause, falls back to ms.
    /// </summary>
    public static string GetUnit(string metric) => metric switch
    {
        "cpu" => "cores",
        "allocRate" => "MB/s",
        _ => "ms",
    };

    /// <summary>
    /// Sequence 0 adds no suffix. Other sequences are zero-padded to three digits, so sequence 7
    /// adds "_007" before ".jsonl".
    /// </summary>
    public static string GetFileName(DateOnly day, int sequence)
        => "lt-telemetry-" + day.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + (sequence == 0 ? "" : "_" + sequence.ToString("000", CultureInfo.InvariantCulture)) + ".jsonl";

    /// <summary>
    /// Matches every name GetFileName builds, with or without a sequence suffix.
    /// </summary>
    public static bool IsTelemetryFile(string fileName) => fileName.StartsWith("lt-telemetry-", StringComparison.Ordinal) && fileName.EndsWith(".jsonl", StringComparison.Ordinal);

    /// <summary>
    /// When the host is the dotnet launcher, the entry assembly path has to come first so the
    /// launcher knows what to run. A standalone executable takes the flag directly.
    /// </summary>
    public static (string FileName, List<string> Arguments) GetViewerStartInfo(string processPath, string entryAssemblyPath, string? file = null)
    {
        var args = new List<string>();
        if (string.Equals(Path.GetFileNameWithoutExtension(processPath), "dotnet", StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(entryAssemblyPath)) args.Add(entryAssemblyPath);
        args.Add("--telemetry-viewer");
        if (file is not null) args.Add(file);
        return (processPath, args);
    }

    /// <summary>
    /// Copies the entries instead of changing them, so summed or caller-owned values keep their
    /// full precision.
    /// </summary>
    static List<TelemetrySourceDto> Rounded(IEnumerable<TelemetrySourceDto> sources)
        => sources.Select(x => new TelemetrySourceDto { Name = x.Name, Count = x.Count, TotalMs = Round(x.TotalMs, 2), MaxMs = Round(x.MaxMs, 2) }).ToList();

    /// <summary>
    /// Midpoints round away from zero, so 2.5 at zero digits becomes 3.
    /// </summary>
    static double Round(double value, int digits) => Math.Round(value, digits, MidpointRounding.AwayFromZero);
}
