using System.Threading.Channels;
using Microsoft.Extensions.Logging;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Composition helpers for <see cref="IAsyncEnumerable{T}"/>: merging multiple streams in
/// whichever order items arrive, chunking by a time window, and a fire-and-forget side-effect
/// observer. All iteration is bounded by a caller-supplied <see cref="CancellationToken"/>.
/// </summary>
public static class AsyncEnumerableHelpers
{
    /// <summary>
    /// Merges multiple async streams into one, yielding whichever stream's next item is ready
    /// first (not a round-robin). The merged sequence ends when every input stream has ended
    /// and the merged output is drained. If any source throws, the exception propagates to the
    /// consumer. Sources are read ahead into an unbounded buffer; when the consumer stops, the
    /// remaining producers are cancelled and awaited.
    /// </summary>
    public static async IAsyncEnumerable<T> MergeAsync<T>(this IReadOnlyList<IAsyncEnumerable<T>> streams, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        if (streams.Count == 0)
            yield break;

        // Taking this path keeps exceptions and disposal on the consumer's own enumerator.
        if (streams.Count == 1)
        {
            // A single source needs no fan-in: stream it directly with no channel/task overhead.
            var enumerator = streams[0].WithCancellation(cancellationToken).ConfigureAwait(false).GetAsyncEnumerator();
            try
            {
                while (await enumerator.MoveNextAsync())
                    yield return enumerator.Current;
            }
            finally
            {
                await enumerator.DisposeAsync();
            }

            yield break;
        }

        // Linked so producers stop both on the caller's token and when the consumer leaves early.
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // Unbounded so producers never block on a slow consumer; memory grows with how far ahead
        // the sources run.
        var channel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions
        {
            SingleReader = true
        });

        var remaining = streams.Count;
        // Sources run concurrently on the thread pool; the tasks are started eagerly by ToList.
        var producers = streams.Select(stream => Task.Run(async () =>
        {
            try
            {
                await foreach (var item in stream.WithCancellation(stop.Token).ConfigureAwait(false))
                    await channel.Writer.WriteAsync(item, stop.Token).ConfigureAwait(false);

                // The last producer to finish normally completes the channel; earlier finishers
                // only decrement, so with 3 sources the count goes 3→2→1→0 and only the third
                // completes the writer.
                if (Interlocked.Decrement(ref remaining) == 0)
                    channel.Writer.TryComplete();
            }
            catch (Exception ex)
            {
                // A faulted source completes the channel with its exception, which the reader
                // rethrows, ending the merged stream for all sources. The cancellation caused by
                // stop also lands here, after the consumer has already left.
                channel.Writer.TryComplete(ex);
            }
        }, CancellationToken.None)).ToList();

        try
        {
            await foreach (var item in channel.Reader.ReadAllAsync(cancellationToken).ConfigureAwait(false))
                yield return item;
        }
        finally
        {
            // Cancelling stop ends any producers still reading or writing, so awaiting them below
            // cannot hang on a source that never ends.
            await stop.CancelAsync().ConfigureAwait(false);
            // Producers catch their own exceptions, so this wait only lets them finish; their
            // failures do not surface here.
            await Task.WhenAll(producers).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Groups a stream's items into <see cref="IReadOnlyList{T}"/> batches: once an item is
    /// available the window is waited out (skipped when the window is not positive), then
    /// every item buffered so far is emitted as one batch. The window is measured on
    /// <paramref name="timeProvider"/> so tests can drive it deterministically. The source is
    /// read ahead into an unbounded buffer by a background producer, which is cancelled and
    /// awaited when the consumer stops. <paramref name="cancellationToken"/> (and the
    /// <see cref="IAsyncEnumerable{T}.GetAsyncEnumerator"/> token when enumerating) cancels
    /// the consumption.
    /// </summary>
    public static async IAsyncEnumerable<IReadOnlyList<T>> BatchAsync<T>(this IAsyncEnumerable<T> source, TimeSpan window, TimeProvider timeProvider, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        using var stop = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        var channel = Channel.CreateUnbounded<T>(new UnboundedChannelOptions
        {
            SingleWriter = true,
            SingleReader = true
        });

        var producer = Task.Run(async () =>
        {
            try
            {
                await foreach (var item in source.WithCancellation(stop.Token).ConfigureAwait(false))
                    await channel.Writer.WriteAsync(item, stop.Token).ConfigureAwait(false);

                // Completing ends the consumer's loop after the remaining items are read.
                channel.Writer.TryComplete();
            }
            catch (Exception ex)
            {
                // Also catches the cancellation from stop once the consumer has left; it only
                // completes the channel.
                channel.Writer.TryComplete(ex);
            }
        }, CancellationToken.None);

        try
        {
            // Waits for at least one item, so no batch is ever empty; returns false once the
            // producer completes and the buffer is drained, or throws the producer's exception.
            while (await channel.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                // The delay lets more items accumulate; with a zero or negative window a batch
                // holds only what was buffered at that moment.
                if (window > TimeSpan.Zero)
                    await Task.Delay(window, timeProvider, cancellationToken).ConfigureAwait(false);

                // A fresh list each time, since the previous batch has been handed to the
                // consumer.
                var batch = new List<T>();
                while (channel.Reader.TryRead(out var item))
                    batch.Add(item);

                yield return batch;
            }
        }
        finally
        {
            // Ends the producer if the downstream stops consuming early (otherwise a source
            // that never ends would leak it).
            await stop.CancelAsync().ConfigureAwait(false);
            // Safe to await without a try because the producer catches everything it throws.
            await producer.ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Observes a stream in a pass-through, side-effect-only way: each item is handed to
    /// <paramref name="onItem"/> as it flows, and <paramref name="onItem"/>'s exceptions are caught
    /// and (when supplied) logged rather than propagated, so a failing observer can't tear down the
    /// stream. The pipeline proceeds; items still flow to the downstream consumer.
    /// </summary>
    public static async IAsyncEnumerable<T> OnEachAsync<T>(this IAsyncEnumerable<T> source, Action<T> onItem, ILogger? logger = null, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var enumerator = source.WithCancellation(cancellationToken).ConfigureAwait(false).GetAsyncEnumerator();
        try
        {
            while (await enumerator.MoveNextAsync())
            {
                // Read before the observer runs so the same item is yielded whether or not onItem
                // throws.
                var item = enumerator.Current;
                try
                {
                    onItem(item);
                }
                catch (Exception ex)
                {
                    // With no logger the exception is dropped silently.
                    logger?.LogCaught(ex, LogLevel.Warning, "OnEachAsync");
                }

                yield return item;
            }
        }
        finally
        {
            await enumerator.DisposeAsync();
        }
    }

    /// <summary>
    /// Pass-through that fires <paramref name="onEnd"/> once when <paramref name="source"/>
    /// finishes (completes, throws or is abandoned by the consumer), after the source has been
    /// disposed. Items stay lazy; footprint stays O(1). No channels / background tasks.
    /// </summary>
    public static async IAsyncEnumerable<T> OnEndAsync<T>(this IAsyncEnumerable<T> source, Action onEnd, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        try
        {
            await foreach (var item in source.WithCancellation(cancellationToken).ConfigureAwait(false))
                yield return item;
        }
        finally
        {
            // Runs on normal completion, on an exception, and when the consumer disposes early; if
            // onEnd throws, that exception replaces any in flight.
            onEnd();
        }
    }
}
