using System.Threading.Channels;

namespace CYRINO.Ctrader.Transport;

/// <summary>
/// Copy-out over channels: a publish is one non-blocking write per subscriber, so no reader can slow the
/// read loop. A full channel drops its oldest entry — stream data is superseded by its next update, and
/// request/response traffic never comes this way.
/// </summary>
internal sealed class CtraderFanout<T>(int capacity = 4096)
{
    // The options every subscriber's channel is created with.
    private readonly BoundedChannelOptions _options = new(capacity)
    {
        FullMode = BoundedChannelFullMode.DropOldest,
        SingleReader = true,
    };

    /// <summary>
    /// Guards the list and the completed flag; Publish runs under it too.
    /// </summary>
    private readonly Lock _lock = new();
    private readonly List<Channel<T>> _channels = [];
    /// <summary>
    /// Once set, stays set; later subscribers get an already-finished channel.
    /// </summary>
    private bool _completed;

    public int Count
    {
        get
        {
            using var _ = _lock.EnterScope();
            return _channels.Count;
        }
    }

    /// <summary>A reader over everything published after this call.</summary>
    public Channel<T> Subscribe()
    {
        var channel = Channel.CreateBounded<T>(_options);
        using (_lock.EnterScope())
        {
            if (_completed)
            {
                // Completed outside the list, so a subscribe after the end never leaks a live
                // channel.
                channel.Writer.TryComplete();  // subscribe after the stream ended reads as already finished
            }
            else
            {
                _channels.Add(channel);
            }
        }

        return channel;
    }

    /// <summary>Stop feeding a subscriber whose consumer is gone, and let it drain what's queued.</summary>
    public void Unsubscribe(Channel<T> channel)
    {
        using (_lock.EnterScope())
        {
            // Removing an absent channel is harmless, so a second unsubscribe or one after
            // Complete is fine.
            _channels.Remove(channel);
        }

        // Completing outside the lock is enough, as the channel is no longer in the list.
        channel.Writer.TryComplete();
    }

    /// <summary>Hand the item to every subscriber; never waits on any of them.</summary>
    public void Publish(T item)
    {
        using (_lock.EnterScope())
        {
            foreach (var channel in _channels)
            {
                // TryWrite on a DropOldest bounded channel always takes the item; on a completed
                // one it returns false and is ignored.
                channel.Writer.TryWrite(item);
            }
        }
    }

    /// <summary>End every subscriber's stream, e.g., when the account's connection closes.</summary>
    public void Complete()
    {
        using (_lock.EnterScope())
        {
            _completed = true;
            foreach (var channel in _channels)
            {
                channel.Writer.TryComplete();
            }

            // Cleared so completed channels aren't held and later publishes reach no one.
            _channels.Clear();
        }
    }
}
