using System.Threading;
using Avalonia.Threading;

namespace CYRINO.App.Helpers;

// Periodic refresh with interval changes that do not restart the clock. Setting a new Interval re-judges
// the wait from the last refresh, so the next refresh lands one full interval after it.
public sealed class RefreshSchedule : IDisposable
{
    private readonly TimeProvider _timeProvider;
    private readonly Action _due;
    private readonly Action<Action> _post;
    private DateTimeOffset? _lastRefresh;
    private TimeSpan? _interval;
    private ITimer? _timer;
    private int _generation;
    private bool _disposed;

    public RefreshSchedule(TimeProvider timeProvider, Action due, Action<Action>? post = null)
    {
        _timeProvider = timeProvider;
        _due = due;
        _post = post ?? (x => Dispatcher.UIThread.Post(x));
    }

    // Null switches refreshing off.
    public TimeSpan? Interval
    {
        get => _interval;
        set
        {
            // An unchanged value returns early so the timer is not reset.
            if (_interval == value)
            {
                return;
            }

            _interval = value;
            Arm();
        }
    }

    public bool IsRunning { get; private set; }

    /// <summary>
    /// Rearms so the next refresh is a full interval from now, e.g. 60 s interval, refreshed at
    /// 10:00:20, next due at 10:01:20.
    /// </summary>
    public void MarkRefreshed()
    {
        _lastRefresh = _timeProvider.GetUtcNow();
        Arm();
    }

    /// <summary>
    /// Only clears the stamp; the next Arm or timer tick treats the data as due immediately.
    /// </summary>
    public void MarkStale() => _lastRefresh = null;

    public void Resume()
    {
        if (_disposed || IsRunning)
        {
            return;
        }

        // Runs at once if no refresh has been recorded or the interval has already passed.
        IsRunning = true;
        Arm();
    }

    public void Pause()
    {
        IsRunning = false;
        Disarm();
    }

    public void Dispose()
    {
        _disposed = true;
        Pause();
    }

    private void Arm()
    {
        Disarm();
        // Paused, disposed or a null interval leaves no timer armed.
        if (_disposed || !IsRunning || _interval is not { } interval)
        {
            return;
        }

        var now = _timeProvider.GetUtcNow();
        var wait = _lastRefresh is { } last ? last + interval - now : TimeSpan.Zero;
        if (wait > TimeSpan.Zero)
        {
            Start(wait);
            return;
        }

        // Due now covers a changed interval ending up in the past, not only a fresh load that landed past it.
        _lastRefresh = now;
        Start(interval);
        _due();
    }

    private void Start(TimeSpan wait)
    {
        // The generation is captured so callbacks from a disarmed timer are ignored.
        var generation = _generation;
        _timer = _timeProvider.CreateTimer(_ => _post(() => OnTimer(generation)), null, wait, Timeout.InfiniteTimeSpan);
    }

    private void OnTimer(int generation)
    {
        if (_disposed || !IsRunning || generation != _generation)
        {
            return;
        }

        _lastRefresh = null;
        Arm(); // Due by definition, so this refreshes and runs a fresh interval.
    }

    private void Disarm()
    {
        _generation++; // Orphans an in-flight timer callback so a superseded wait never refreshes twice.
        _timer?.Dispose();
        _timer = null;
    }
}
