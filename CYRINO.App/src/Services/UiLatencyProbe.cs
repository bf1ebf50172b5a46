/*
 * Measures how long the UI dispatcher takes to run queued work at Normal and at Background
 * priority. A one-shot timer calls Tick after UiProbeInterval and is re-armed from Tick, so ticks
 * never overlap. While telemetry is running, each tick posts one probe per priority, and the probe
 * reports its post time and, once run, the elapsed time. Start is idempotent, and Dispose stops
 * further ticks.
 */
using System.Threading;
using Avalonia.Threading;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.App.Services;

public sealed class UiLatencyProbe : IDisposable
{
    private readonly ITelemetryManager _telemetryManager;
    private readonly TimeProvider _timeProvider;
    private ITimer? _timer;
    /// <summary>
    /// Set to 1 while a probe of that priority is queued and reset to 0 by the probe itself on the
    /// UI thread.
    /// </summary>
    private int _normalPending;
    private int _backgroundPending;

    public UiLatencyProbe(ITelemetryManager telemetryManager, TimeProvider timeProvider)
    {
        _telemetryManager = telemetryManager;
        _timeProvider = timeProvider;
    }

    public void Start()
    {
        if (_timer is not null) return;
        // An infinite period makes the timer fire once; Tick re-arms it, re-reading the interval
        // each time.
        _timer = _timeProvider.CreateTimer(_ => Tick(), null, _telemetryManager.UiProbeInterval, Timeout.InfiniteTimeSpan);
    }

    public void Dispose()
    {
        _timer?.Dispose();
        _timer = null;
    }

    private void Tick()
    {
        if (_telemetryManager.IsRunning)
        {
            Probe(background: false, ref _normalPending, DispatcherPriority.Normal);
            Probe(background: true, ref _backgroundPending, DispatcherPriority.Background);
        }

        // Re-arming happens even while telemetry is stopped, so probing resumes when it starts;
        // after Dispose, _timer is null and the chain ends.
        _timer?.Change(_telemetryManager.UiProbeInterval, Timeout.InfiniteTimeSpan);
    }

    private void Probe(bool background, ref int pending, DispatcherPriority priority)
    {
        // Skip while the previous probe of this priority is still queued: that backlog is the freeze being measured.
        if (Interlocked.Exchange(ref pending, 1) == 1) return;

        var posted = _timeProvider.GetTimestamp();
        _telemetryManager.ReportUiProbePosted(background, posted);
        Dispatcher.UIThread.Post(
            () =>
            {
                _telemetryManager.ReportUiProbeRan(background, _timeProvider.GetElapsedTime(posted));
                // Clearing the flag inside the UI callback means a new probe of this priority can
                // be posted only after the previous one has actually run.
                if (background) Volatile.Write(ref _backgroundPending, 0);
                else Volatile.Write(ref _normalPending, 0);
            },
            priority);
    }
}
