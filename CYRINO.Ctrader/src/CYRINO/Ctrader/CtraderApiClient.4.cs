/*
 * Streams live cTrader data as async sequences: order book depth for one contract, position
 * updates, and polled unrealized profit and loss for one position. Each stream takes the current
 * session from GetSession. The depth and PnL streams link the caller's token to the session's
 * Ended token, so they stop when either one fires. Depth and execution subscriptions are released
 * in finally blocks, which run when the consumer stops enumerating, the token cancels, or reading
 * throws.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Channels;
using Google.Protobuf;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Connections;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.Quotes;
using CYRINO.Contracts.Dtos.Accounts;
using CYRINO.Contracts.Dtos.Results;
using CYRINO.Contracts.Dtos.States;
using CYRINO.Contracts.Dtos.TradingAccounts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IRepositoryServices;
using Microsoft.Extensions.Logging;
using CYRINO.Ctrader.DtoMappings;

namespace CYRINO.Ctrader;

public sealed partial class CtraderApiClient : ICtraderApiClient
{
    public async IAsyncEnumerable<MarketDepthUpdateDto> WatchOrderbookAsync(ContractDto contract, int rows, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        contract.MustNotBeNull();
        rows.MustBePositive();

        var session = GetSession();
        var brokerContractId = DtoMappings.CtraderTrading.ParseContractId(contract);

        // The linked token cancels when the caller cancels or the session ends.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, session.Ended.Token);
        var ct = linked.Token;

        // Holds the contract ids this call subscribed to, so cleanup releases only those.
        var registration = new HashSet<long>();

        await session.Depth.EnsureSubscribedAsync(brokerContractId, ct).ConfigureAwait(false);
        // The id is added only after subscribing succeeds. If EnsureSubscribedAsync throws, the
        // try block is never entered and no cleanup runs.
        registration.Add(brokerContractId);

        try
        {
            await foreach (var orderbook in session.Depth.ReadOrderBookAsync(brokerContractId, ct).ConfigureAwait(false))
            {
                yield return ToDepthUpdate(session, orderbook, rows);
            }
        }
        finally
        {
            // Cleanup is told whether the linked token was cancelled, which separates a cancel or
            // session end from a normal end of the stream.
            await session.Depth.CleanupAfterCancelAsync(registration, linked.IsCancellationRequested).ConfigureAwait(false);
        }
    }
    public async IAsyncEnumerable<PositionDto> WatchPositionsAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var session = GetSession();

        // Subscribing before the snapshot queues execution events that arrive while
        // GetPositionsAsync runs. A position may therefore be yielded twice, once from the
        // snapshot and once from an event.
        var executions = session.Executions.Subscribe();

        try
        {
            foreach (var position in await GetPositionsAsync(cancellationToken))
                yield return position;

            await foreach (var message in executions.Reader.ReadAllAsync(cancellationToken))
            {
                // Skips messages that are not execution events, events without a position, and any
                // status other than open or closed.
                if (message is not ProtoOAExecutionEvent exec ||
                    exec.Position is null ||
                    exec.Position.PositionStatus is
                        not (ProtoOAPositionStatus.PositionStatusOpen or
                             ProtoOAPositionStatus.PositionStatusClosed))
                {
                    continue;
                }

                yield return ToPosition(session, exec.Position);
            }
        }
        finally
        {
            session.Executions.Unsubscribe(executions);
        }
    }
    public async IAsyncEnumerable<PositionPnlDto> WatchPnlAsync(PositionDto position, [EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var session = GetSession();
        long positionId = 0;
        // If the id cannot be parsed, the stream ends without yielding anything.
        if (CtraderTrading.ParseId(position.PositionId) is { } idValue) positionId = idValue;
        else yield break;
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, session.Ended.Token);
        while (!linked.IsCancellationRequested)
        {
            ProtoOAGetPositionUnrealizedPnLRes response;
            ProtoOAPositionUnrealizedPnL? pnl;
            try
            {
                // The response lists every position. If this one is missing, that round yields
                // nothing and polling continues. A cancel ends the stream quietly, while other
                // exceptions propagate to the consumer.
                response = await GetPositionPnlAsync(session, linked.Token);
                pnl = response.PositionUnrealizedPnL.FirstOrDefault(x => x.PositionId == positionId);
            }
            catch (OperationCanceledException) when (linked.IsCancellationRequested) { yield break; }
            
            // The raw NetUnrealizedPnL is scaled by the response's MoneyDigits to get a money
            // amount.
            if (pnl is not null) yield return new PositionPnlDto
            {
                Position = position.Quantity,
                UnrealizedPnl = (double)CtraderUnits.ToMoney(pnl.NetUnrealizedPnL, response.MoneyDigits)
            };

            // Waits PositionPnlInterval on the _time provider. A cancel during the wait ends the
            // loop.
            try { await Task.Delay(CtraderConstants.PositionPnlInterval, _time, linked.Token); }
            catch (OperationCanceledException) { break; }
        }
    }
}
