using System.Collections.Concurrent;
using System.Diagnostics;
using CYRINO.Contracts.Dtos.Telemetry;
using CYRINO.Contracts.Interfaces.ITelemetry;

namespace CYRINO.Contracts.Telemetry;

/// <summary>
/// Sampled latency counters. A count/total/max triple per source drains as the channel
/// telemetry; only deltas since the last drain are reported. Counter updates are
/// Interlocked, so sources can live on any thread and firing never blocks the caller.
/// </summary>
public sealed class TelemetryCounters : ITelemetryCounters
{
    /// <summary>The shared instance the data path instruments.</summary>
    public static TelemetryCounters Shared { get; } = new();

    /// <summary>
    /// Ordinal keys: source and gauge names differing only in case or culture form are kept as
    /// separate entries.
    /// </summary>
    private readonly ConcurrentDictionary<string, Counter> _counters = new(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, double> _gauges = new(StringComparer.Ordinal);
    private volatile bool _enabled = true;

    /// <summary>Whether sources record. Defaults on; disabling stops counters and SetGauge from recording.</summary>
    public bool IsEnabled
    {
        get => _enabled;
        set => _enabled = value;
    }

    /// <inheritdoc />
    public void Increment(string source, long count = 1)
    {
        if (!_enabled)
            return;
        // Increment adds to Count alone, so a counted-only source drains with TotalMs and MaxMs of
        // zero.
        Interlocked.Add(ref Get(source).Count, count);
    }

    /// <inheritdoc />
    public void Measure(string source, TimeSpan elapsed)
    {
        if (!_enabled)
            return;
        var counter = Get(source);
        var ticks = elapsed.Ticks;
        // Count is bumped before Ticks, so a drain landing between them sees the count without its
        // latency, which is the race the Drain summary describes.
        Interlocked.Increment(ref counter.Count);
        Interlocked.Add(ref counter.Ticks, ticks);

        // Lock-free max. Retry only while ticks still beats the stored max. Example: max 5, we
        // hold 8, another thread stores 9 first; seen is 9, 8 > 9 fails and the loop ends.
        long seen;
        for (var observed = Volatile.Read(ref counter.MaxTicks); ticks > observed; observed = seen)
        {
            seen = Interlocked.CompareExchange(ref counter.MaxTicks, ticks, observed);
            if (seen == observed)
                break;
        }
    }

    /// <inheritdoc />
    public TelemetryScope Time(string source) => new(this, source, Stopwatch.GetTimestamp());

    /// <inheritdoc />
    public void SetGauge(string name, double value)
    {
        if (_enabled)
            _gauges[name] = value;
    }

    /// <inheritdoc />
    public void AdjustGauge(string name, double delta) =>
        _gauges.AddOrUpdate(name, delta, (_, value) => value + delta);

    /// <summary>Drain every counter with recorded activity, resetting as it reads. A source can
    /// race a drain (a latency that lands after its count does) and report a zero average; the
    /// next drain carries it in full.</summary>
    public IReadOnlyList<TelemetrySourceDto> Drain()
    {
        var drained = new List<TelemetrySourceDto>();
        foreach ((var name, var counter) in _counters)
        {
            var count = Interlocked.Exchange(ref counter.Count, 0);
            var ticks = Interlocked.Exchange(ref counter.Ticks, 0);
            var maxTicks = Interlocked.Exchange(ref counter.MaxTicks, 0);
            // Idle sources are skipped but stay registered, so they can report again later.
            if (count == 0 && ticks == 0)
                continue;

            drained.Add(
                new TelemetrySourceDto
                {
                    Name = name,
                    Count = count,
                    TotalMs = TimeSpan.FromTicks(ticks).TotalMilliseconds,
                    MaxMs = TimeSpan.FromTicks(maxTicks).TotalMilliseconds,
                }
            );
        }

        return drained;
    }

    /// <summary>The current gauge snapshot; zero-valued gauges are omitted.</summary>
    public IReadOnlyDictionary<string, double> GetGauges() =>
        _gauges.Where(x => x.Value != 0).ToDictionary(x => x.Key, x => x.Value);

    /// <summary>
    /// Existing sources take the plain lookup. GetOrAdd keeps one Counter per source even when two
    /// threads add it at once.
    /// </summary>
    private Counter Get(string source) =>
        _counters.TryGetValue(source, out var counter) ? counter : _counters.GetOrAdd(source, _ => new Counter());

    /// <summary>
    /// Public fields rather than properties, because Interlocked needs them by ref.
    /// </summary>
    private sealed class Counter
    {
        public long Count;
        public long Ticks;
        public long MaxTicks;
    }
}
