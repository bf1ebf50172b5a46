/*
 * Checks that TelemetryTail reads a JSON-lines telemetry file incrementally. Each ReadNew returns
 * only the complete lines added since the last call, a partly written last line waits for its
 * newline, and a file rewritten in place is read again from its start. FindNewestFile is checked
 * against a folder of mixed file names. Sample builds one serialized sample a given number of
 * seconds after T0, and Read turns what ReadNew returns into sample times.
 */
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Telemetry;
using CYRINO.Domain.Managers;
using CYRINO.Repository.Repositories;
using CYRINO.TelemetryViewer;
using CYRINO.Tests.Domain;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TelemetryViewer;

public sealed class TelemetryTailTests : IDisposable
{
    private static readonly DateTimeOffset T0 = new(2024, 5, 2, 10, 0, 0, TimeSpan.Zero);
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-telemetry-").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    private static string Sample(int second) => TelemetryJsonHelpers.Serialize(new TelemetrySampleDto { Time = T0.AddSeconds(second), IntervalMs = 1000 });

    private static IEnumerable<DateTimeOffset> Read(TelemetryTail tail) => TelemetryJsonHelpers.ParseLines(tail.ReadNew()).Select(x => x.Time);

    [Fact]
    public void A_file_the_telemetry_manager_writes_is_read_once_line_by_line()
    {
        TelemetryRepository store = new(_dir);
        TelemetryManager manager = new(new TelemetryCounters(), store, new TelemetryProcessReader(), Fake<IMarketDataManager>.Create().Object,
            Fake<IMarketDepthManager>.Create().Object, TimeProvider.System, NullLogger<TelemetryManager>.Instance);
        manager.Configure(true, false);
        // The tail is opened after Configure, since FindNewestFile needs a file in the folder. The
        // first ReadNew picks up whatever was already written.
        TelemetryTail tail = new(TelemetryTail.FindNewestFile(_dir)!);
        List<string> read = [.. tail.ReadNew()];
        for (var i = 0; i < 3; i++)
        {
            manager.Sample();
            read.AddRange(tail.ReadNew());
        }
        manager.Stop();
        read.AddRange(tail.ReadNew());

        // Reading in pieces must give exactly the file's lines, with none lost or repeated across
        // calls.
        Assert.Equal(File.ReadAllLines(tail.Path), read);
        // Spike lines are left out of the comparison, so only the start, sample and stop sequence
        // is checked.
        Assert.Equal(["start", "sample", "sample", "sample", "sample", "stop"], TelemetryJsonHelpers.ParseLines(read).Select(x => x.Type).Where(x => x != "spike"));

        // These first 20 characters have no newline, so ReadNew holds them back. Once the rest and
        // a newline land, one whole sample at second 3 comes out.
        File.AppendAllText(tail.Path, Sample(3)[..20]); // a writer mid-line
        Assert.Empty(tail.ReadNew());
        File.AppendAllText(tail.Path, Sample(3)[20..] + "\n");
        Assert.Equal([T0.AddSeconds(3)], Read(tail));
    }

    [Fact]
    public void A_replaced_file_is_read_from_its_start()
    {
        var path = Path.Combine(_dir, TelemetryHelpers.GetFileName(DateOnly.FromDateTime(T0.Date), 0));
        File.WriteAllText(path, Sample(1) + "\n" + Sample(2) + "\n");
        TelemetryTail tail = new(path);
        tail.ReadNew();

        // The rewrite is shorter than what the tail has already read, and ReadNew is expected to
        // start over and return only the sample at second 5.
        File.WriteAllText(path, Sample(5) + "\n");

        Assert.Equal([T0.AddSeconds(5)], Read(tail));
    }

    [Fact]
    public void The_newest_file_is_the_last_segment_of_the_last_day()
    {
        foreach (var name in new[] { "lt-telemetry-20240502_002.jsonl", "lt-telemetry-20240501_003.jsonl", "lt-telemetry-20240502.jsonl", "lt-20240503.log" })
            File.WriteAllText(Path.Combine(_dir, name), "");

        // The file with the latest day wins, and within that day the numbered segment is picked
        // over the unnumbered one. The .log file is ignored.
        Assert.Equal("lt-telemetry-20240502_002.jsonl", Path.GetFileName(TelemetryTail.FindNewestFile(_dir)));
    }
}
