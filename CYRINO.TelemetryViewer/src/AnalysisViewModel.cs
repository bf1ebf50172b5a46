/*
 * Turns telemetry DTOs into display text for view rows, formatting times and numbers with the
 * invariant culture. A spike row shows an episode's time span, its reasons and the top sources of
 * its first spike. A source row shows a source's count and its timing totals.
 */
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Helpers;
using System.Globalization;

namespace CYRINO.TelemetryViewer;

public partial class SpikeRowViewModel(TelemetrySpikeEpisodeDto episode) : ObservableObject
{
    /// <summary>
    /// Replacing Episode also raises change notifications for the three derived texts, so bound
    /// views refresh them.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TimeText), nameof(ReasonText), nameof(SourcesText))]
    public partial TelemetrySpikeEpisodeDto Episode { get; set; } = episode;
    public string TimeText
    {
        get
        {
            var start = Episode.Start.ToString("HH:mm:ss", CultureInfo.InvariantCulture);
            // With more than one spike, the end time and spike count are appended, e.g. "12:00:01
            // – 12:00:03 (3 s)"; with one spike, only the start shows.
            var range = Episode.Spikes.Count > 1
                      ? $" – {Episode.End.ToString("HH:mm:ss", CultureInfo.InvariantCulture)} ({Episode.Spikes.Count} s)"
                      : "";
            return start + range;
        }
    }
    public string ReasonText => TelemetryHelpers.DescribeReasons(Episode.Peaks);
    /// <summary>
    /// Guards the empty list, where Spikes[0] would throw.
    /// </summary>
    public string SourcesText => Episode.Spikes.Count > 0
                               ? TelemetryHelpers.DescribeTopSources(Episode.Spikes[0], count: 3)
                               : "";
}
public class SourceRowViewModel
{
    public SourceRowViewModel(TelemetrySourceDto source) => Source = source;
    public TelemetrySourceDto Source { get; }
    public string Name => Source.Name;
    public string CountText => Source.Count.ToString("N0", CultureInfo.InvariantCulture);
    /// <summary>
    /// A zero value shows as blank rather than "0"; otherwise at most one decimal is kept, e.g.
    /// 12.34 becomes "12.3".
    /// </summary>
    public string TotalText => Source.TotalMs != 0 ? Source.TotalMs.ToString("0.#", CultureInfo.InvariantCulture) : "";
    public string MaxText => Source.MaxMs != 0 ? Source.MaxMs.ToString("0.#", CultureInfo.InvariantCulture) : "";
}
