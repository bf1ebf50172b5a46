/*
 * Streams live account and bar data from the current session as async sequences. Each method
 * subscribes a channel to session notifications, starts or acquires the feed, and yields a first
 * result. It then yields again whenever notifications arrive. Cleanup runs in `finally` blocks, so
 * it also happens when the consumer stops early or cancels.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Channels;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Types;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Broker;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Common;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Portfolio;
using CYRINO.Contracts.Dtos.Quotes;
using CYRINO.Contracts.Dtos.Symbols;
using CYRINO.Contracts.Dtos.Trader;
using CYRINO.Contracts.Dtos.Trends;
using CYRINO.Ctrader.Abstractions.Models.Account;
using CYRINO.Ctrader.Abstractions.Models.Brokers;
using CYRINO.Ctrader.Abstractions.Models.Common;
using CYRINO.Ctrader.Abstractions.Models.Depth;
using CYRINO.Ctrader.Abstractions.Models.Equities;
using CYRINO.Ctrader.Abstractions.Models.Orders;
using CYRINO.Ctrader.Abstractions.Models.Positions;
using CYRINO.Ctrader.Abstractions.Models.Quotes;
using CYRINO.Ctrader.Abstractions.Models.Symbols;
using CYRINO.Ctrader.Abstractions.Models.SymbolCategories;
using CYRINO.Ctrader.Abstractions.Models.Trader;
using CYRINO.Ctrader.Abstractions.Models.Trends;
using CYRINO.Ctrader.Abstractions.Requests.OrderFlow;
using CYRINO.Ctrader.Abstractions.Responses.Brokers;
using CYRINO.Ctrader.DtoMappings;

namespace CYRINO.Ctrader;

public sealed partial class CtraderApiClient : ICtraderApiClient
{
    /// <inheritdoc />
    public async IAsyncEnumerable<AccountPnlDto> GetBrokerAccountsUpdatesAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        // Subscribing before the start call means any change signalled while the start is awaited
        // is already queued on the channel.
        var channel = session.AccountChanged.Subscribe();

        try
        {
            await StartAccountAsync(session, cancellationToken);
            // The lock keeps a writer from changing the account state while it is being read.
            var readAccounts = () =>
            {
                using (session.AccountLock.EnterScope())
                {
                    return session.AccountState.GetValues();
                }
            };
            // Signals carry no data and only their arrival matters. Pending ones are covered by
            // the snapshot below, so draining them prevents an immediate duplicate snapshot.
            while (channel.Reader.TryRead(out _))
            {
            }
            foreach (var account in readAccounts())
            {
                yield return account;
            }
            // The loop ends when the channel completes; cancellation makes the wait throw instead.
            while (await channel.Reader.WaitToReadAsync(cancellationToken))
            {
                // Several signals that arrive together collapse into one snapshot.
                while (channel.Reader.TryRead(out _))
                {
                }
                foreach (var account in readAccounts())
                {
                    yield return account;
                }
            }
        }
        finally
        {
            // Runs when the consumer disposes the enumerator early, on cancellation, or on an
            // exception, so the channel stops receiving signals.
            session.AccountChanged.Unsubscribe(channel);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<IReadOnlyList<AccountValueDto>> GetBrokerAccountsValueUpdatesAsync([EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var channel = session.AccountChanged.Subscribe();

        try
        {
            await StartAccountAsync(session, cancellationToken);
            // The do-while yields the first snapshot before waiting for any signal.
            do
            {
                while (channel.Reader.TryRead(out _))
                {
                }
                IReadOnlyList<AccountValueDto> accounts;
                using (session.AccountLock.EnterScope())
                {
                    accounts = session.AccountState.GetValues();
                }
                // The whole list is yielded as one item, unlike the per-account stream above.
                yield return accounts;
            }
            while (await channel.Reader.WaitToReadAsync(cancellationToken));
        }
        finally
        {
            session.AccountChanged.Unsubscribe(channel);
        }
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<BarDto> GetBarUpdatesAsync(ContractDto contract, ChartTimeframe timeframe, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Only a mapping whose second value is 1 is accepted. A timeframe with no mapping, or any
        // other second value, is rejected before anything is acquired.
        if (CtraderHistory.GetPeriod(timeframe) is not { } found || found.Item2 != 1)
        {
            throw new NotSupportedException($"cTrader has no live {timeframe} bars.");
        }
        var period = found.Item1;

        var session = GetSession();
        var symbolId = Resolve(session, contract);
        // Spot is acquired before live bars, and the `finally` below releases them in the reverse
        // order.
        await AcquireSpotAsync(session, symbolId, cancellationToken);
        LiveBarLine liveState;
        try
        {
            liveState = await AcquireLiveBarsAsync(session, symbolId, period, cancellationToken);
        }
        catch
        {
            // Releasing spot here keeps a failed live-bar acquisition from leaving the spot
            // acquisition held.
            await ReleaseSpotAsync(session, symbolId);
            throw;
        }
        BarDto? seed;
        Channel<BarDto> channel;
        // Reading the last bar and subscribing under one lock on liveState makes the pair atomic
        // with respect to other code locking that object.
        lock (liveState)
        {
            seed = liveState.Last;
            channel = liveState.Bars.Subscribe();
        }

        try
        {
            // Seed is null until a bar exists, so the stream then starts with the first published
            // bar.
            if (seed is not null)
            {
                yield return seed;
            }

            await foreach (var bar in channel.Reader.ReadAllAsync(cancellationToken))
            {
                yield return bar;
            }
        }
        finally
        {
            liveState.Bars.Unsubscribe(channel);
            await ReleaseLiveBarsAsync(session, symbolId, period);
            await ReleaseSpotAsync(session, symbolId);
        }
    }
}
