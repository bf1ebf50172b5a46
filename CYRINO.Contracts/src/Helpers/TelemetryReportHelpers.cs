using System.Globalization;
using System.Text;

using CYRINO.Contracts.Dtos.Telemetry;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Shared helpers for turning analyzed captured telemetry records into views for different consumers.
/// </summary>
public static class TelemetryReportHelpers
{
    /// <summary>
    /// Groups analyzed spikes into episodes: a spike opens a new episode when it is marked as an episode start or
    /// belongs to a different episode than the current one, and a start record resets the grouping.
    /// </summary>
    /// <param name="records">
    /// The captured records.
    /// </param>
    /// <returns>
    /// The spike episodes.
    /// </returns>
    public static List<TelemetrySpikeEpisodeDto> GroupEpisodes(IEnumerable<TelemetryRecordDto> records)
    {
        var result = new List<TelemetrySpikeEpisodeDto>();
        TelemetrySpikeEpisodeDto? episode = null;
        foreach (var record in records)
        {
            if (record.Type == "start")
            {
                // A start record ends any open episode, so spikes from a following run never join
                // an episode from the previous one, even when their episode numbers match.
                episode = null;
                continue;
            }

            var spike = record.Spike;
            if (spike == null)
                continue;

            // A spike with the same episode number as the current one still opens a new episode
            // when it is marked as a start, so repeated episode numbers from separate runs or
            // restarts are never merged.
            if (episode == null || spike.EpisodeStart || spike.Episode != episode.Episode)
            {
                episode = new TelemetrySpikeEpisodeDto
                {
                    Episode = spike.Episode,
                    Start = spike.Time,
                };
                result.Add(episode);
            }

            // End moves forward with every spike, so it marks the last spike's time; records are
            // expected in time order for Start to stay at or before End.
            episode.End = spike.Time;
            episode.Spikes.Add(spike);
            foreach (var reason in spike.Reasons)
            {
                // Peaks keep one entry per metric: the first reason seen fixes the threshold, and
                // later reasons for the same metric only raise the value, so a peak holds the
                // largest value seen across the whole episode.
                var peak = episode.Peaks.FirstOrDefault(x => x.Metric == reason.Metric);
                if (peak == null)
                {
                    episode.Peaks.Add(new TelemetrySpikeReasonDto
                    {
                        Metric = reason.Metric,
                        Value = reason.Value,
                        Threshold = reason.Threshold,
                    });
                }
                else
                {
                    peak.Value = Math.Max(peak.Value, reason.Value);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Gets the records in the specified time window, comparing their instants.
    /// </summary>
    /// <param name="records">
    /// The records.
    /// </param>
    /// <param name="from">
    /// The first instant to include.
    /// </param>
    /// <param name="to">
    /// The last instant to include.
    /// </param>
    /// <returns>
    /// The matching records, in encountered order.
    /// </returns>
    public static List<TelemetryRecordDto> GetRange(IEnumerable<TelemetryRecordDto> records, DateTimeOffset from, DateTimeOffset to)
    {
        // Both bounds are inclusive and DateTimeOffset compares instants, so records with
        // different offsets but the same moment match alike.
        return records.Where(x => x.Time >= from && x.Time <= to).ToList();
    }

    /// <summary>
    /// Gets the instant window covered by a spike episode: from the first spike's detection window to the episode
    /// end.
    /// </summary>
    /// <param name="episode">
    /// The episode.
    /// </param>
    /// <returns>
    /// The first and last instant of the episode.
    /// </returns>
    public static (DateTimeOffset From, DateTimeOffset To) GetEpisodeRange(TelemetrySpikeEpisodeDto episode)
    {
        // An episode built by GroupEpisodes always holds at least one spike, so the fallback to
        // Start applies only to episodes built elsewhere; using WindowStart widens the range back
        // to the samples that triggered the first spike.
        return (episode.Spikes.Count > 0 ? episode.Spikes[0].WindowStart : episode.Start, episode.End);
    }

    /// <summary>
    /// Sums the per-source telemetry of all samples in the records.
    /// </summary>
    /// <param name="records">
    /// The records.
    /// </param>
    /// <returns>
    /// One aggregated source per source name.
    /// </returns>
    public static List<TelemetrySourceDto> SumSources(IEnumerable<TelemetryRecordDto> records)
    {
        return TelemetryHelpers.SumSources(records.Where(x => x.Sample != null).Select(x => x.Sample!.Sources));
    }

    /// <summary>
    /// Formats the canonical text report of captured telemetry: a header, a summary of the observed metrics over all
    /// samples, the spike episodes with their triggering reasons and most expensive sources, and the final sources
    /// and gauges.
    /// </summary>
    /// <param name="records">
    /// The captured records.
    /// </param>
    /// <param name="title">
    /// An optional title to put in the header instead of the default one.
    /// </param>
    /// <returns>
    /// The report text.
    /// </returns>
    public static string FormatReport(IReadOnlyList<TelemetryRecordDto> records, string? title = null)
    {
        var text = new StringBuilder();
        var samples = records.Where(x => x.Sample != null).Select(x => x.Sample!).ToList();
        var spikes = records.Where(x => x.Spike != null).Select(x => x.Spike!).ToList();

        text.AppendLine(title ?? "Limitless Workstation telemetry");
        // This return comes after the title so an empty capture still yields a report with its
        // header, and it skips First/Last access on an empty list.
        if (records.Count == 0)
        {
            text.AppendLine("No records.");
            return text.ToString();
        }

        // The last start record is used, so a capture holding several runs reports the settings of
        // the most recent one.
        var run = records.LastOrDefault(x => x.Type == "start")?.Run;
        // The first and last records are taken as the time span, which holds only when records are
        // in time order.
        AppendLine(text, $"From {Time(records[0].Time)} to {Time(records[^1].Time)}");
        AppendLine(text, $"Samples: {samples.Count}, spikes: {spikes.Count}");
        if (run != null)
            AppendLine(text, $"Run: version {run.Version}, {run.Os}, {run.Runtime}, {run.Cores} cores, interval {run.IntervalMs:0} ms, detailed {run.Detailed}");

        // Min, Average and Max throw on an empty sequence, so the metric table is written only
        // when there is at least one sample.
        if (samples.Count > 0)
        {
            text.AppendLine();
            text.AppendLine("Metric                     min        avg        max");
            Summary("CPU (%)", x => x.CpuPercent, text, samples);
            Summary("CPU (cores)", x => x.CpuCores, text, samples);
            Summary("UI latency max (ms)", x => x.UiLatencyMaxMs, text, samples);
            Summary("UI latency avg (ms)", x => x.UiLatencyAvgMs, text, samples);
            Summary("UI background max (ms)", x => x.UiBackgroundMaxMs, text, samples);
            Summary("UI stalls", x => x.UiStalls, text, samples);
            Summary("UI longest stall (ms)", x => x.UiStallMaxMs, text, samples);
            Summary("Working set (MB)", x => x.WorkingSetMb, text, samples);
            Summary("Private (MB)", x => x.PrivateMb, text, samples);
            Summary("GC heap (MB)", x => x.GcHeapMb, text, samples);
            Summary("Alloc (MB/s)", x => x.AllocMbPerSecond, text, samples);
            Summary("GC pause (ms)", x => x.GcPauseMs, text, samples);
            Summary("Gen0 collections", x => x.Gen0, text, samples);
            Summary("Gen1 collections", x => x.Gen1, text, samples);
            Summary("Gen2 collections", x => x.Gen2, text, samples);
            Summary("Lock contentions", x => x.LockContentions, text, samples);
            Summary("Threads", x => x.Threads, text, samples);
            Summary("Thread pool threads", x => x.ThreadPoolThreads, text, samples);
            Summary("Thread pool queue", x => x.ThreadPoolQueue, text, samples);
        }

        var episodes = GroupEpisodes(records);
        if (episodes.Count > 0)
        {
            text.AppendLine();
            text.AppendLine("Spikes");
            foreach (var episode in episodes)
            {
                // The count is shown in seconds, which holds only when spikes are produced once
                // per second.
                AppendLine(text, $"  {Time(episode.Start)} – {Time(episode.End)} ({episode.Spikes.Count} s): {TelemetryHelpers.DescribeReasons(episode.Peaks)}");
                // Each spike's top lists are merged and deduplicated by name first, so a source
                // that appears in both TopByTime and TopByCount is counted once per spike before
                // summing over the episode.
                var sources = TelemetryHelpers.SumSources(episode.Spikes.Select(x => x.TopByTime.Concat(x.TopByCount).DistinctBy(y => y.Name)));
                // The summary spike only carries the recomputed top five lists, so the shared
                // top-sources formatter can describe the whole episode as if it were one spike.
                var summary = new TelemetrySpikeDto
                {
                    TopByTime = TelemetryHelpers.GetTopByTime(sources, 5),
                    TopByCount = TelemetryHelpers.GetTopByCount(sources, 5),
                };
                AppendLine(text, $"    {TelemetryHelpers.DescribeTopSources(summary, 5)}");
            }
        }

        var topSources = TelemetryHelpers.SumSources(samples.Select(x => x.Sources));
        if (topSources.Count > 0)
        {
            text.AppendLine();
            text.AppendLine("Sources (summed over the samples)");
            text.Append(FormatSources(topSources));
        }

        // Gauges are shown only from the last sample, as the final state of the capture; earlier
        // gauge values are not reported.
        if (samples.Count > 0 && samples[^1].Gauges.Count > 0)
        {
            text.AppendLine();
            AppendLine(text, $"Gauges at {Time(samples[^1].Time)}");
            foreach (var (name, value) in samples[^1].Gauges)
                AppendLine(text, $"  {name,-40} {value,10:0.##}");
        }

        return text.ToString();
    }

    /// <summary>
    /// Formats a table of per-source telemetry: a header and one line per source.
    /// </summary>
    /// <param name="sources">
    /// The sources.
    /// </param>
    /// <returns>
    /// The text.
    /// </returns>
    public static string FormatSources(IEnumerable<TelemetrySourceDto> sources)
    {
        var text = new StringBuilder();
        AppendLine(text, $"  {"Source",-40} {"Count",10} {"Total ms",12} {"Max ms",10}");
        foreach (var source in sources)
            text.AppendLine(FormatSource(source));

        return text.ToString();
    }

    /// <summary>
    /// Formats one source as a line of a table: the name, the count, the total and the largest duration.
    /// </summary>
    /// <param name="source">
    /// The source.
    /// </param>
    /// <returns>
    /// The text.
    /// </returns>
    public static string FormatSource(TelemetrySourceDto source)
    {
        // The invariant culture keeps the decimal separator fixed, so the table reads the same on
        // every machine.
        return string.Create(CultureInfo.InvariantCulture, $"  {source.Name,-40} {source.Count,10} {source.TotalMs,12:0.##} {source.MaxMs,10:0.##}");
    }

    /// <summary>
    /// Formats captured telemetry as newline-delimited raw records, one per line.
    /// </summary>
    /// <param name="records">
    /// The records.
    /// </param>
    /// <returns>
    /// The text.
    /// </returns>
    public static string FormatJsonLines(IEnumerable<TelemetryRecordDto> records)
    {
        // Each raw record is written unchanged with a trailing newline, so the output ends with a
        // newline whenever it holds at least one record and is empty otherwise.
        return string.Concat(records.Select(x => x.Raw + "\n"));
    }

    private static string Time(DateTimeOffset time)
    {
        // Milliseconds and the offset are included so that spikes a few milliseconds apart stay
        // distinct and times from different zones stay unambiguous.
        return time.ToString("yyyy-MM-dd HH:mm:ss.fff zzz", CultureInfo.InvariantCulture);
    }

    private static void AppendLine(StringBuilder text, FormattableString line)
    {
        // Interpolated values are formatted with the invariant culture so that numbers and dates
        // do not depend on the user's locale.
        text.AppendLine(line.ToString(CultureInfo.InvariantCulture));
    }

    private static void Summary(string name, Func<TelemetrySampleDto, double> value, StringBuilder text, List<TelemetrySampleDto> samples)
    {
        var values = samples.Select(value).ToList();
        AppendLine(text, $"{name,-22} {values.Min(),10:0.##} {values.Average(),10:0.##} {values.Max(),10:0.##}");
    }
}
