using System.Runtime.CompilerServices;
using System.Threading.Channels;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Ctrader.DtoMappings;

namespace CYRINO.Ctrader;

/// <summary>
///     <para>Streaming − spot ticks and order-book depth deltas.</para>
/// </summary>
public sealed partial class CtraderApiClient
{
    private const int DefaultDepthRows = 10;

    /// <summary>
    ///     <para>Async infinite stream of ticks for an instrument. Acquires a spot subscription on enumeration, releases it on <c>DisposeAsync</c>.</para>
    /// </summary>
    /// <param name="contract">
    ///     <para>Contract identifying the instrument.</para>
    /// </param>
    /// <param name="cancellationToken">
    ///     <para>Propagated cancellation.</para>
    /// </param>
    /// <returns>
    ///     <para>Async enumerable of replay-then-live ticks.</para>
    /// </returns>
    public async IAsyncEnumerable<MarketDataTickDto> StreamTicksAsync(
        ContractDto contract,
        [EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var symbolId = Resolve(session, contract);

        var line = await AcquireSpotAsync(session, symbolId, cancellationToken);

        // atomic snapshot+subscribe under the line's lock so a tick broadcast between
        // the two operations can't be double-counted by both the snapshot and the live stream
        IReadOnlyList<MarketDataTickDto> snapshot;
        Channel<IReadOnlyList<MarketDataTickDto>> channel;

        lock (line)
        {
            snapshot = line.State.GetSnapshot();
            channel = line.Ticks.Subscribe();
        }

        try
        {
            foreach (var t in snapshot)
            {
                yield return t;
            }

            // Ticks arrive in batches; each batch is flattened so callers see single ticks in
            // broadcast order, after all snapshot ticks.
            await foreach (var batch in channel.Reader.ReadAllAsync(cancellationToken))
            foreach (var t in batch)
            {
                yield return t;
            }
        }
        finally
        {
            // Runs on completion, cancellation or early DisposeAsync by the caller, so the
            // subscriber count on the line always returns to its prior value.
            line.Ticks.Unsubscribe(channel);

            await ReleaseSpotAsync(session, symbolId);
        }
    }

    /// <summary>
    ///     <para>Async infinite stream of order-book depth updates. Acquires spot and depth subscriptions on enumeration, releases them on <c>DisposeAsync</c>.</para>
    /// </summary>
    /// <param name="contract">
    ///     <para>Contract identifying the instrument.</para>
    /// </param>
    /// <param name="rows">
    ///     <para>Row cap for the per-update book snapshot.</para>
    /// </param>
    /// <param name="cancellationToken">
    ///     <para>Propagated cancellation.</para>
    /// </param>
    /// <returns>
    ///     <para>Async enumerable of depth updates produced by the book.</para>
    /// </returns>
    public async IAsyncEnumerable<MarketDepthUpdateDto> StreamMarketDepthAsync(
        ContractDto contract,
        int rows = DefaultDepthRows,
        [EnumeratorCancellation]
        CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var symbolId = Resolve(session, contract);

        await AcquireSpotAsync(session, symbolId, cancellationToken);

        DepthLine line;

        try
        {
            line = await AcquireDepthAsync(session, symbolId, cancellationToken);
        }
        catch (Exception)
        {
            // A failed depth acquire would otherwise leak the spot subscription, because the
            // finally below is only entered once enumeration reaches the try.
            await ReleaseSpotAsync(session, symbolId);

            throw;
        }

        // The book is per stream, so each caller's row cap applies only to its own updates.
        var book = new CtraderDepthBook(rows);

        // snapshot-seed the book then atomically subscribe under the line's lock so a
        // broadcast that slipped between the two operations can't land twice
        IReadOnlyList<MarketDepthUpdateDto> snapshot;
        Channel<ProtoOADepthEvent> channel;

        lock (line)
        {
            var seed = new ProtoOADepthEvent
            {
                CtidTraderAccountId = session.AccountId,
                SymbolId = (ulong)symbolId
            };

            // Seeding the book from the line's current quotes as one NewQuotes event lets the same
            // Apply path build the initial snapshot and later deltas.
            seed.NewQuotes.AddRange(line.Quotes.Values);

            snapshot = book.Apply(seed);

            // Subscribing inside the same lock as the seed means an event broadcast after the seed
            // lands only in the channel, never in both.
            channel = line.Events.Subscribe();
        }

        try
        {
            foreach (var dto in snapshot)
            {
                yield return dto;
            }

            await foreach (var ev in channel.Reader.ReadAllAsync(cancellationToken))
            foreach (var dto in book.Apply(ev))
            {
                yield return dto;
            }
        }
        finally
        {
            // Release order mirrors acquisition: channel first so no more events arrive, then
            // depth, then spot.
            line.Events.Unsubscribe(channel);

            await ReleaseDepthAsync(session, symbolId);

            await ReleaseSpotAsync(session, symbolId);
        }
    }
}
