/*
 * Writes three telemetry samples through TelemetryRepository, adding a spike record after any
 * sample that DetectSpike flags. It then opens the folder in ViewerViewModel and checks the
 * samples, spike episodes, sources and report text the viewer builds. A second test opens a
 * missing file and expects a status message instead of an exception.
 */
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Helpers;
using CYRINO.Repository.Repositories;
using CYRINO.TelemetryViewer;

namespace CYRINO.Tests.TelemetryViewer;

public sealed class ViewerViewModelTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-viewer-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void An_opened_file_shows_its_spike_sources_and_report()
    {
        var t0 = new DateTimeOffset(2024, 5, 2, 10, 0, 0, TimeSpan.Zero);
        TelemetryRepository writer = new(_dir);
        TelemetrySourceDto source = new() { Name = "chart.render", Count = 40, TotalMs = 300, MaxMs = 30 };
        for (var i = 1; i <= 3; i++)
        {
            // CpuCores goes 1, 2, 3, so samples 2 and 3 exceed the 1.5-core threshold the report
            // names. That gives one episode running from second 2 to second 3.
            TelemetrySampleDto sample = new() { Time = t0.AddSeconds(i), IntervalMs = 1000, CpuCores = i, Sources = [source] };
            writer.Append(TelemetryJsonHelpers.Serialize(sample), t0);
            if (TelemetryHelpers.DetectSpike(sample) is { Count: > 0 } reasons)
                writer.Append(TelemetryJsonHelpers.Serialize(TelemetryHelpers.BuildSpike([(sample, [source])], reasons, 1, i == 2)), t0);
        }
        // The writer is closed before the viewer opens the folder.
        writer.Close();

        using ViewerViewModel viewer = new();
        viewer.Open(_dir);

        Assert.Equal(3, viewer.Samples.Count);
        var episode = Assert.Single(viewer.Episodes);
        Assert.Equal("10:00:02 – 10:00:03 (2 s)", episode.TimeText);
        Assert.Equal("time: chart.render 300 ms/40; count: chart.render ×40", episode.SourcesText);
        Assert.Equal("chart.render", Assert.Single(viewer.Sources).Name);
        Assert.Contains("cpu 3 cores ≥ 1.5", viewer.ReportText);
    }

    [Fact]
    public void A_missing_file_says_it_cannot_be_read()
    {
        using ViewerViewModel viewer = new();
        viewer.Open(Path.Combine(_dir, "missing.jsonl"));

        // Opening a file that doesn't exist reports the failure through StatusText.
        Assert.StartsWith("Can't read: ", viewer.StatusText);
    }
}
