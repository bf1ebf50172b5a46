using System.Collections.Concurrent;
using System.Threading.Channels;

using Google.Protobuf;

using CYRINO.Contracts.Dtos.Brokers;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Ctrader.DtoMappings;
using CYRINO.Ctrader.Transport;

namespace CYRINO.Ctrader;

/// <summary>
/// A cTrader account after authentication: the connection, the application-level catalogues, and the
/// account-level streams this connector fans out.
/// </summary>
internal sealed class CtraderSession
{
    /// <summary>
    /// The one connection this account talks over; its close ends the session's streams.
    /// </summary>
    public required CtraderConnection Connection { get; init; }
    public required long AccountId { get; init; }

    /// <summary>The login, for logs and errors.</summary>
    public required string Account { get; init; }
    /// <summary>
    /// Live versus demo account, as the connection was opened.
    /// </summary>
    public required bool IsLive { get; init; }

    /// <summary>The server the connection reached.</summary>
    public required string ServerKey { get; init; }
    public required string BrokerName { get; init; }

    /// <summary>Hedged accounts keep each position separate; netting accounts aggregate by symbol.</summary>
    public required bool IsNetting { get; init; }

    /// <summary>The number of decimal places in the account's money amounts.</summary>
    public required uint MoneyDigits { get; init; }

    /// <summary>The latest account snapshot.</summary>
    public required CtraderAccountState AccountState { get; init; }

    // The two app-level catalogues. They are replaced wholesale, so a request can grab the set it needs
    // from here once, without holding any lock.
    public IReadOnlyDictionary<long, ProtoOALightSymbol> Symbols { get; set; } = new Dictionary<long, ProtoOALightSymbol>();
    /// <summary>
    /// Asset id to name; replaced wholesale like the symbol catalogue.
    /// </summary>
    public IReadOnlyDictionary<long, string> Assets { get; set; } = new Dictionary<long, string>();
    public IReadOnlyDictionary<long, ProtoOASymbolCategory> Categories { get; set; } = new Dictionary<long, ProtoOASymbolCategory>();
    public IReadOnlyDictionary<long, string> AssetClasses { get; set; } = new Dictionary<long, string>();

    // Learned as symbols resolve.
    public ConcurrentDictionary<long, ProtoOASymbol> FullSymbols { get; } = new();
    /// <summary>
    /// Held while a line is added, counted, or unsubscribed, so the upstream subscribe and
    /// unsubscribe for a symbol don't race.
    /// </summary>
    public SemaphoreSlim Subscriptions { get; } = new(1, 1);
    /// <summary>
    /// Keyed by symbol id; also the lock that End takes to close every line, so code that adds
    /// lines should take it too.
    /// </summary>
    public Dictionary<long, SpotLine> Spots { get; } = [];
    public Dictionary<long, DepthLine> Depths { get; } = [];
    /// <summary>
    /// One line per symbol and timeframe, so two timeframes of one symbol stream apart.
    /// </summary>
    public Dictionary<(long Symbol, ProtoOATrendbarPeriod Period), LiveBarLine> LiveBars { get; } = [];
    /// <summary>
    /// Execution events, including ones that also answered a request.
    /// </summary>
    public CtraderFanout<IMessage> Executions { get; } = new(256);

    // Published when the account snapshot changes, so a subscriber knows to re-read `AccountState`.
    public CtraderFanout<bool> AccountChanged { get; } = new(64);

    /// <summary>Serializes updates to <see cref="AccountState"/> and reads of it.</summary>
    public Lock AccountLock { get; } = new();

    /// <summary>Task completing when the account's live state is ready to serve requests.</summary>
    public Task? AccountStarted { get; set; }

    /// <summary>
    /// The last request for the account's unrealized P&amp;L and when it was taken, so concurrent reads can
    /// share it.
    /// </summary>
    public (DateTimeOffset Taken, Task<ProtoOAGetPositionUnrealizedPnLRes> Task)? PositionPnl { get; set; }

    /// <summary>Completes every channel once: the account closed, nothing more is coming on this session.</summary>
    public void End()
    {
        // Idempotent: a second End returns before touching any channel.
        if (Ended.IsCancellationRequested)
        {
            return;
        }

        // Cancelled first so waiters give up before their channels finish.
        Ended.Cancel();
        Executions.Complete();
        AccountChanged.Complete();
        lock (Spots)
        {
            foreach (var line in Spots.Values)
            {
                // Completing rather than removing lets readers drain what is queued.
                line.Ticks.Complete();
            }
            foreach (var line in Depths.Values)
            {
                line.Events.Complete();
            }
            foreach (var line in LiveBars.Values)
            {
                line.Bars.Complete();
            }
        }
    }

    /// <summary>Cancelled when the session ends, the cue for anything waiting on it to give up.</summary>
    public CancellationTokenSource Ended { get; } = new();
}

/// <summary>One symbol's live quotes.</summary>
internal sealed class SpotLine
{
    /// <summary>
    /// Ticks are deltas against this state; it lives as long as the line.
    /// </summary>
    public CtraderQuoteState State { get; } = new();  // the cumulative snapshot deltas combine into

    /// <summary>Trader refcount: the line closes upstream once the last consumer leaves.</summary>
    public int Count { get; set; }
    /// <summary>
    /// 4096 queued tick batches per reader before the oldest are dropped.
    /// </summary>
    public CtraderFanout<IReadOnlyList<MarketDataTickDto>> Ticks { get; } = new(4096);
}

/// <summary>One symbol's live market depth.</summary>
internal sealed class DepthLine
{
    /// <summary>
    /// Keyed by the depth quote id, so a later event replaces or removes the same level.
    /// </summary>
    public Dictionary<ulong, ProtoOADepthQuote> Quotes { get; } = [];

    /// <summary>Trader refcount: the line unsubscribes upstream once the last consumer leaves.</summary>
    public int Count { get; set; }

    /// <summary>The depth events fanned out to the line's consumers.</summary>
    public CtraderFanout<ProtoOADepthEvent> Events { get; } = new(4096);
}

/// <summary>One (symbol, timeframe) live bar line: cTrader's bar stream fanned out to its consumers.</summary>
internal sealed class LiveBarLine
{
    /// <summary>The running bar, if any.</summary>
    public BarDto? Last { get; set; }

    /// <summary>Trader refcount: the line unsubscribes upstream once the last consumer leaves.</summary>
    public int Count { get; set; }
    /// <summary>
    /// A slow reader loses its oldest bars once 4096 are queued.
    /// </summary>
    public CtraderFanout<BarDto> Bars { get; } = new(4096);
}
