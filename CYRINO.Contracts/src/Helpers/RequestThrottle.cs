/*
 * Limits callers to maxRequests per sliding window by keeping the send times of recent requests in
 * a queue. WaitAsync lets one waiter at a time through a one-slot semaphore, drops the times that
 * have left the window, and takes a slot when fewer than maxRequests remain; otherwise it sleeps
 * until the oldest time leaves the window and checks again.
 */
using Microsoft.Extensions.Logging;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// A sliding-window throttle: at most the given number of requests pass in any window, and
/// later callers wait for a free slot instead of failing.
/// </summary>
public sealed class RequestThrottle(
    int maxRequests,
    TimeSpan window,
    TimeProvider? timeProvider = null,
    ILogger? logger = null,
    string label = "")
{
    /// <summary>
    /// Holds later callers back while one waiter sleeps, so only one of them claims the slot that
    /// frees up.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Send times, oldest first; a time is added only while fewer than maxRequests are held.
    /// </summary>
    private readonly Queue<DateTimeOffset> _sent = new();

    /// <summary>
    /// Old times are removed only inside WaitAsync, so this can count requests that already left
    /// the window.
    /// </summary>
    public int Count
    {
        get { lock (_sent) return _sent.Count; }
    }

    public async Task WaitAsync(CancellationToken cancellationToken = default)
    {
        // Cancelled here, the method throws before try, so the gate is not released because it was
        // never taken.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            while (true)
            {
                TimeSpan wait;
                lock (_sent)
                {
                    DateTimeOffset now = (timeProvider ?? TimeProvider.System).GetUtcNow();
                    // A time exactly one window old is dropped, so its slot is free again at that
                    // moment.
                    while (_sent.Count > 0 && now - _sent.Peek() >= window)
                    {
                        _sent.Dequeue();
                    }

                    if (_sent.Count < maxRequests)
                    {
                        _sent.Enqueue(now);
                        return;
                    }

                    // Example: with 2 per 10 s, sends at 0 s and 4 s and now 7 s, the wait is 10 −
                    // (7 − 0) = 3 s; at 10 s the 0 s entry is dropped.
                    wait = window - (now - _sent.Peek());
                }

                logger?.LogDebug(
                    "Throttle {Throttle}: {Count} requests in {Window}, waiting {Wait}",
                    label, maxRequests, window, wait);
                // After the delay the loop checks again instead of taking the slot directly;
                // cancellation here ends the wait with an exception.
                await Task.Delay(wait, timeProvider ?? TimeProvider.System, cancellationToken);
            }
        }
        finally
        {
            // Runs once the gate is held, including when the delay is cancelled, so the next
            // waiter can go on.
            _gate.Release();
        }
    }
}
