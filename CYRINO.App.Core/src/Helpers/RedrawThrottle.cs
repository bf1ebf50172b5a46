using System.Threading;
using Avalonia.Threading;

namespace CYRINO.App.Helpers;

// Keeps a view's redraw rate low while its data ticks fast. Since the ticks are snapshots rather than
// increments, drawing only the newest one once the interval has passed since the last redraw loses
// nothing -- the next draw is simply that much fresher. A request after a quiet spell redraws at once.
public sealed class RedrawThrottle : IDisposable
{
    private readonly TimeProvider _timeProvider;
    private readonly TimeSpan _interval;
    private readonly Action _redraw;
    private readonly Action<Action> _post;
    private DateTimeOffset? _lastRedraw;
    private ITimer? _timer;
    private bool _disposed;

    public RedrawThrottle(TimeProvider timeProvider, TimeSpan interval, Action redraw, Action<Action>? post = null)
    {
        _timeProvider = timeProvider;
        _interval = interval;
        _redraw = redraw;
        _post = post ?? (x => Dispatcher.UIThread.Post(x));
    }

    /// <summary>
    /// A pending timer already covers this request, so extra requests while waiting are dropped.
    /// </summary>
    public void Request()
    {
        if (_disposed || _timer is not null)
        {
            return;
        }

        var now = _timeProvider.GetUtcNow();
        // The first request ever, or one after a quiet spell longer than the interval, redraws
        // synchronously.
        var wait = _lastRedraw is { } last ? last + _interval - now : TimeSpan.Zero;
        if (wait <= TimeSpan.Zero)
        {
            _lastRedraw = now;
            _redraw();
            return;
        }

        // The timer fires on a pool thread, so the redraw is posted to the UI thread.
        _timer = _timeProvider.CreateTimer(_ => _post(OnDue), null, wait, Timeout.InfiniteTimeSpan);
    }

    public void Dispose()
    {
        _disposed = true;
        _timer?.Dispose();
        _timer = null;
    }

    private void OnDue()
    {
        // The timer is cleared before the disposed check so a later Request can schedule again.
        _timer?.Dispose();
        _timer = null;
        if (_disposed)
        {
            return;
        }

        // The stamp is taken at redraw time, not at the request, so the next interval counts from
        // the actual draw.
        _lastRedraw = _timeProvider.GetUtcNow();
        _redraw();
    }
}
