using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Helpers;
using CYRINO.Repository.Repositories;
using CYRINO.TelemetryViewer;

namespace CYRINO.Tests.TelemetryViewer;

public sealed class TelemetryTailTests : IDisposable
{
    private static readonly DateTimeOffset T0 = new(2024, 5, 2, 10, 0, 0, TimeSpan.Zero);
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-telemetry-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static string Sample(int second) => TelemetryJsonHelpers.Serialize(new TelemetrySampleDto { Time = T0.AddSeconds(second), IntervalMs = 1000 });

    private static IEnumerable<DateTimeOffset> Read(TelemetryTail tail) => TelemetryJsonHelpers.ParseLines(tail.ReadNew()).Select(x => x.Time);

    [Fact]
    public void A_growing_file_gives_each_record_once()
    {
        TelemetryRepository writer = new(_dir);
        writer.Append(TelemetryJsonHelpers.Serialize("start", new TelemetryRunDto { Time = T0, Cores = 4 }), T0);
        writer.Append(Sample(1), T0);
        TelemetryTail tail = new(TelemetryTail.FindNewestFile(_dir)!);

        Assert.Equal([T0, T0.AddSeconds(1)], Read(tail));
        Assert.Empty(tail.ReadNew());

        writer.Append(Sample(2), T0);
        writer.Close();
        File.AppendAllText(tail.Path, Sample(3)[..20]); // the writer mid-line
        Assert.Equal([T0.AddSeconds(2)], Read(tail));

        writer.Append(Sample(3)[20..], T0);
        Assert.Equal([T0.AddSeconds(3)], Read(tail));
        writer.Close();
    }

    [Fact]
    public void A_replaced_file_is_read_from_its_start()
    {
        var path = Path.Combine(_dir, TelemetryHelpers.GetFileName(DateOnly.FromDateTime(T0.Date), 0));
        File.WriteAllText(path, Sample(1) + "\n" + Sample(2) + "\n");
        TelemetryTail tail = new(path);
        tail.ReadNew();

        File.WriteAllText(path, Sample(5) + "\n");

        Assert.Equal([T0.AddSeconds(5)], Read(tail));
    }

    [Fact]
    public void The_newest_file_is_the_last_segment_of_the_last_day()
    {
        foreach (var name in new[] { "lt-telemetry-20240502_002.jsonl", "lt-telemetry-20240501_003.jsonl", "lt-telemetry-20240502.jsonl", "lt-20240503.log" })
            File.WriteAllText(Path.Combine(_dir, name), "");

        Assert.Equal("lt-telemetry-20240502_002.jsonl", Path.GetFileName(TelemetryTail.FindNewestFile(_dir)));
    }
}
