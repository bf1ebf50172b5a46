using System.Threading;

namespace CYRINO.App.Helpers;

// A producer thread Sets freely; the consumer Takes the newest. Nothing queues, so a slow
// consumer sees the latest state instead of every intermediate one.
public sealed class LatestValue<T> where T : class
{
    private T? _value;

    public void Set(T value) => Interlocked.Exchange(ref _value, value);

    /// <summary>
    /// Returns null when nothing was Set since the last Take; each value is handed out at most
    /// once.
    /// </summary>
    public T? Take() => Interlocked.Exchange(ref _value, null);
}
