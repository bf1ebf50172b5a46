using System.Runtime.CompilerServices;
using CYRINO.Ctrader.Transport;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>Streams that re-read a state or a request each time the account reports a change.</summary>
internal static class CtraderEvents
{
    /// <summary>Subscribes before <paramref name="start"/>, then yields <paramref name="read"/> once and after each change; a null read yields nothing.</summary>
    public static async IAsyncEnumerable<T> Snapshot<T>(CtraderFanout<bool> changed,
        [EnumeratorCancellation] CancellationToken cancellationToken, Func<T?> read, Func<Task> start)
        where T : class
    {
        var channel = changed.Subscribe();
        try
        {
            await start();
            do
            {
                // Several queued changes give one read.
                while (channel.Reader.TryRead(out _))
                {
                }

                if (read() is { } value)
                {
                    yield return value;
                }
            }
            while (await channel.Reader.WaitToReadAsync(cancellationToken));
        }
        finally
        {
            changed.Unsubscribe(channel);
        }
    }

    /// <summary>Fetches once and after each change, yielding the selected items of every answer.</summary>
    public static async IAsyncEnumerable<TItem> Subscribe<TResponse, TItem>(CtraderFanout<bool> changed,
        [EnumeratorCancellation] CancellationToken cancellationToken, Func<Task<TResponse>> fetch,
        Func<TResponse, IEnumerable<TItem>> select)
    {
        var channel = changed.Subscribe();
        try
        {
            do
            {
                while (channel.Reader.TryRead(out _))
                {
                }

                foreach (var item in select(await fetch()))
                {
                    yield return item;
                }
            }
            while (await channel.Reader.WaitToReadAsync(cancellationToken));
        }
        finally
        {
            changed.Unsubscribe(channel);
        }
    }
}
