/*
 * Serves the account side of a cTrader session: positions, orders, fills, account history, account
 * and position P&L, and new orders, all read or sent as requests over the session's connection.
 * Subscriptions are woken by the session's AccountChanged publisher. Each wake rebuilds values
 * either from a fresh request or from a copy of the shared AccountState taken under AccountLock.
 * Account and P&L subscriptions first wait on one shared start per session. That start reconciles
 * open positions and their margin, reads the P&L once, subscribes to the P&L stream and only then
 * publishes, polling instead when the stream is refused. Position P&L answers are cached per
 * session for one interval, and history reads page through time windows with a cap of 40 pages.
 */
using System.Runtime.CompilerServices;

using Google.Protobuf;

using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces;
using CYRINO.Ctrader.DtoMappings;

using Microsoft.Extensions.Logging;

using System.IO;

namespace CYRINO.Ctrader;

public sealed partial class CtraderApiClient
{
    /// <summary>
    /// Gathers the ticks of one quote side by paging backwards from to. Each new page is inserted
    /// in front of the ticks already held. At most 40 requests are made, and the walk also ends
    /// once to has been pulled back to from or earlier.
    /// </summary>
    private static async Task<List<(DateTimeOffset Time, double Price)>> GetTicksAsync(CtraderSession session, long symbolId, ProtoOAQuoteType type, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken)
    {
        var ticks = new List<(DateTimeOffset, double)>();

        // The period is walked backwards: each further page is asked up to just before the earliest tick received,
        // until the answer reports no more or comes back empty
        for (int page = 0; page < 40 && from < to; page++)
        {
            var response = await session.Connection.RequestAsync<ProtoOAGetTickDataRes>(
                new ProtoOAGetTickDataReq
                {
                    CtidTraderAccountId = session.AccountId,
                    SymbolId = symbolId,
                    Type = type,
                    FromTimestamp = CtraderUnits.ToMilliseconds(from),
                    ToTimestamp = CtraderUnits.ToMilliseconds(to),
                },
                historical: true,
                cancellationToken);

            var pageTicks = CtraderHistory.DecodeTicks(response.TickData.Select(x => (x.Timestamp, x.Tick)));

            // Inserting at index 0 puts each older page ahead of the newer pages gathered before
            // it.
            ticks.InsertRange(0, pageTicks);

            if (!response.HasMore || pageTicks.Count == 0)
            {
                break;
            }

            // Moving to 1 ms before this page's first tick keeps that tick from being asked for
            // again: a page starting at 12:00:00.500 makes the next page end at 12:00:00.499.
            to = pageTicks[0].Time.AddMilliseconds(-1);
        }

        return ticks;
    }

    /// <summary>
    /// Awaits a task whose failure does not matter to the caller. Broker request errors, I/O errors
    /// and timeouts are only logged at debug level, while any other exception, cancellation
    /// included, still reaches the caller.
    /// </summary>
    private async Task IgnoreFailureAsync(Task task, string what)
    {
        try
        {
            await task;
        }
        catch (Exception e) when (e is BrokerRequestException or IOException or TimeoutException)
        {
            _logger.LogDebug(e, "cTrader {What} failed", what);
        }
    }

    /// <summary>
    /// The reader builds values from a locked copy of the account state, the account name and the
    /// current time. The starter hands over the one shared account start rather than a new one per
    /// subscriber.
    /// </summary>
    public IAsyncEnumerable<IReadOnlyList<AccountValueDto>> SubscribeAccountSummaryAsync(CancellationToken cancellationToken = default)
    {
        var session = GetSession();

        return CtraderEvents.Snapshot(
            session.AccountChanged, cancellationToken,
            () => CtraderAccounts.ToValues(ReadAccountState(session), session.Account, _time.GetUtcNow()),
            () => StartAccountAsync(session, cancellationToken));
    }

    // The state is copied under the account lock, so a writer cannot change it while it is read.
    private static CtraderAccountSnapshot ReadAccountState(CtraderSession session)
    {
        lock (session.AccountLock)
        {
            return session.AccountState.Snapshot();
        }
    }

    public IAsyncEnumerable<AccountPnlDto> SubscribeAccountPnlAsync(string account, CancellationToken cancellationToken = default)
    {
        var session = GetSession();

        return CtraderEvents.Snapshot(
            session.AccountChanged, cancellationToken,
            () =>
            {
                // The lock makes Currency and UnrealizedPnl come from one consistent state. A
                // subscription for another account, or a state with no P&L yet, yields null rather
                // than a zero P&L.
                lock (session.AccountLock)
                {
                    return account != session.Account ? (AccountPnlDto?)null : session.AccountState.UnrealizedPnl is null
                        ? null
                        : new AccountPnlDto
                        {
                            Account = session.Account,
                            Currency = session.AccountState.Currency,
                            UnrealizedPnl = (double)session.AccountState.UnrealizedPnl.Value,
                        };
                }
            },
            () => StartAccountAsync(session, cancellationToken));
    }

    // Everything the account subscriptions read before they push: the open positions and their margin, the account
    // P&L, and the P&L stream. If the stream is refused for an account, the P&L is read again periodically instead.
    private Task StartAccountAsync(CtraderSession session, CancellationToken cancellationToken)
    {
        // Only one start at a time per session: two subscriptions must not reconcile the same positions twice, and
        // a subscription that is cancelled must not cancel the start for the others
        lock (session.AccountLock)
        {
            // The pattern matches a null or a faulted task, so a start is begun the first time and
            // again after a failure. A start that is still running, has finished, or was cancelled
            // is reused.
            if (session.AccountStarted is not { IsFaulted: false })
            {
                // The task is stored before the lock is released, so a second caller finds it and
                // waits on it instead of sending a second reconcile.
                session.AccountStarted = StartAccountCoreAsync(session);
            }

            // WaitAsync ties only this caller's wait to its token; cancelling it leaves the shared
            // task running for the others.
            return session.AccountStarted.WaitAsync(cancellationToken);
        }
    }

    private async Task StartAccountCoreAsync(CtraderSession session)
    {
        // Started by a subscription, it has to outlive it: a subscription is only a reader of this state
        var cancellationToken = session.Ended.Token;
        // A failed reconcile faults the whole start, which StartAccountAsync then begins again for
        // the next subscription.
        var reconcile = await ReconcileAsync(session, cancellationToken);

        // Optional: a refusal does not stop the start
        ProtoOAGetPositionUnrealizedPnLRes? pnl = null;

        try
        {
            pnl = await GetPositionPnlAsync(session, cancellationToken);
        }
        catch (Exception e) when (e is CtraderRequestException or TimeoutException)
        {
            _logger.LogWarning("cTrader account P&L not read ({Refusal}); it comes only from the P&L stream", e.Message);
        }

        lock (session.AccountLock)
        {
            // Only open positions are stored. Each keeps its used margin, converted with the
            // position's own money digits when it has them and the session's otherwise. A position
            // without used margin is kept with a null margin.
            session.AccountState.SetPositions(reconcile.Position.Where(x => x.PositionStatus == ProtoOAPositionStatus.PositionStatusOpen).Select(x => (x.PositionId, x.HasUsedMargin ? CtraderUnits.ToMoney((long)x.UsedMargin, x.HasMoneyDigits ? x.MoneyDigits : session.MoneyDigits) : (decimal?)null)));

            if (pnl is not null)
            {
                // When the one-off read failed, the stored P&L is left as it was, for the stream
                // to set.
                session.AccountState.UnrealizedPnl = ToUnrealizedPnl(pnl);
            }
        }

        var streamed = true;

        try
        {
            // An AlreadySubscribed refusal leaves streamed true, so it counts as a working stream.
            // Any other request error or a timeout marks the stream as missing.
            await session.Connection.RequestAsync<ProtoOAv1PnLChangeSubscribeRes>(
                    new ProtoOAv1PnLChangeSubscribeReq { CtidTraderAccountId = session.AccountId }, historical: false, cancellationToken);
        }
        catch (CtraderRequestException e) when (e.Code == CtraderErrors.AlreadySubscribed)
        {
        }
        catch (Exception e) when (e is CtraderRequestException or TimeoutException)
        {
            streamed = false;

            _logger.LogWarning(
                "cTrader account P&L stream refused ({Refusal}); {Fallback}",
                e.Message,
                pnl is not null ? "the P&L is read again every few seconds" : "the unrealized P&L and equity stay empty");
        }

        // Readers waiting for the start get the state read now
        session.AccountChanged.Publish(true);

        // Polling starts only when the stream was refused and the one-off read worked. If the
        // one-off read also failed, nothing polls, as the warning above reports.
        if (!streamed && pnl is not null)
        {
            // Not awaited: the poll runs until the session ends, and the start completes without
            // waiting for it.
            _ = PollAccountPnlAsync(session);
        }
    }

    /// <summary>
    /// The raw net P&amp;L of every position is summed first and converted to money once, with the
    /// answer's money digits. An answer with no positions sums to 0 before conversion.
    /// </summary>
    private static decimal ToUnrealizedPnl(ProtoOAGetPositionUnrealizedPnLRes answer)
        => CtraderUnits.ToMoney(answer.PositionUnrealizedPnL.Sum(x => x.NetUnrealizedPnL), answer.MoneyDigits);

    private async Task PollAccountPnlAsync(CtraderSession session)
    {
        var cancellationToken = session.Ended.Token;

        // Session end cancels the delay or a pending request, and a closing connection can surface
        // as an I/O error. Either one ends the loop without logging.
        try
        {
            while (true)
            {
                // Waiting first puts the first poll one interval after the start's own read. The
                // delay runs on the client's time provider.
                await Task.Delay(CtraderConstants.PositionPnlInterval, _time, cancellationToken);

                ProtoOAGetPositionUnrealizedPnLRes answer;

                try
                {
                    // Goes through the shared cache, so a round may reuse an answer that a
                    // position P&L subscriber asked for within the same interval.
                    answer = await GetPositionPnlAsync(session, cancellationToken);
                }
                catch (CtraderRequestException e) when (e.Code == CtraderErrors.BlockedPayloadType)
                {
                    // A lasting refusal: the account P&L comes only from the P&L stream from here on
                    _logger.LogWarning("cTrader account P&L no longer read ({Refusal})", e.Message);

                    return;
                }
                catch (Exception e) when (e is CtraderRequestException or TimeoutException)
                {
                    // A passing failure; the next round tries again
                    _logger.LogDebug("cTrader account P&L not read again: {Refusal}", e.Message);

                    continue;
                }

                var unrealized = ToUnrealizedPnl(answer);

                lock (session.AccountLock)
                {
                    // An unchanged total is not published, so readers wake only when the P&L
                    // moves. The continue inside the lock still releases it.
                    if (session.AccountState.UnrealizedPnl == unrealized)
                    {
                        continue;
                    }

                    session.AccountState.UnrealizedPnl = unrealized;
                }

                // Published outside the lock, as the start does.
                session.AccountChanged.Publish(true);
            }
        }
        catch (Exception e) when (e is OperationCanceledException or IOException)
        {
        }
    }

    /// <summary>
    /// Reconcile returns the account's current positions and orders. Several methods here read it
    /// fresh rather than using the stored state.
    /// </summary>
    private static Task<ProtoOAReconcileRes> ReconcileAsync(CtraderSession session, CancellationToken cancellationToken)
        => session.Connection.RequestAsync<ProtoOAReconcileRes>(new ProtoOAReconcileReq { CtidTraderAccountId = session.AccountId }, historical: false, cancellationToken);

    public async Task<IReadOnlyList<PositionDto>> GetPositionsAsync(CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var response = await ReconcileAsync(session, cancellationToken);

        var positions = new List<PositionDto>();

        // Entries that are not open are filtered out, and each open position is mapped with its
        // contract.
        positions.AddRange(response.Position.Where(x => x.PositionStatus == ProtoOAPositionStatus.PositionStatusOpen).Select(x => ToPosition(session, x)));

        return positions;
    }

    public IAsyncEnumerable<PositionDto> SubscribePositionsAsync(CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        // Per-subscription memory of the positions open in the previous answer. The first answer
        // is compared with an empty list, so it reports nothing as closed.
        var open = new List<ProtoOAPosition>();

        // The answer lists open positions only, so one open in the last answer and missing from this one has closed:
        // it goes out again as closed, with quantity 0
        return CtraderEvents.Subscribe(
            session.AccountChanged, cancellationToken, () => ReconcileAsync(session, cancellationToken),
            response =>
            {
                var last = open;
                open = response.Position.Where(x => x.PositionStatus == ProtoOAPositionStatus.PositionStatusOpen).ToList();
                // A closed entry is a copy of the last open one with only its status changed. With
                // last {1, 2} and now {2, 3}, positions 2 and 3 go out as open, then 1 as closed.
                var closed = last.Where(x => open.All(y => y.PositionId != x.PositionId)).Select(x => new ProtoOAPosition(x) { PositionStatus = ProtoOAPositionStatus.PositionStatusClosed });
                return open.Concat(closed).Select(x => ToPosition(session, x));
            });
    }

    private static PositionDto ToPosition(CtraderSession session, ProtoOAPosition position)
        => CtraderTrading.ToPosition(position, session.Account, GetContract(session, position.TradeData.SymbolId));

    public IAsyncEnumerable<PositionPnlDto> SubscribePositionPnlAsync(PositionDto position, CancellationToken cancellationToken = default)
    {
        var session = GetSession();

        return CtraderEvents.Subscribe(
            session.AccountChanged, cancellationToken, () => GetPositionPnlAsync(session, cancellationToken),
            response => response.PositionUnrealizedPnL.Where(x => x.PositionId == long.Parse(position.PositionId)).Select(x => CtraderPrices.ToPositionPnl(
                x, response.MoneyDigits,
                ReadAccountState(session).Positions.GetValueOrDefault(x.PositionId)?.UsedMargin,
                position.Contract, position.Currency, session.Account, _time.GetUtcNow())));
    }

    // One answer is shared by every caller for one interval; a failed one is asked again
    private Task<ProtoOAGetPositionUnrealizedPnLRes> GetPositionPnlAsync(CtraderSession session, CancellationToken cancellationToken)
    {
        var now = _time.GetUtcNow();

        lock (session.AccountLock)
        {
            if (session.PositionPnl is not { } cached || now - cached.Item1 >= CtraderConstants.PositionPnlInterval || cached.Item2.IsFaulted)
            {
                // The request uses the session's end token, not the caller's, because other
                // callers may be waiting on the same task.
                session.PositionPnl = (now, session.Connection.RequestAsync<ProtoOAGetPositionUnrealizedPnLRes>(new ProtoOAGetPositionUnrealizedPnLReq { CtidTraderAccountId = session.AccountId }, historical: false, session.Ended.Token));
            }

            return session.PositionPnl.Value.Item2.WaitAsync(cancellationToken);
        }
    }

    public async Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var response = await ReconcileAsync(session, cancellationToken);

        var orders = new List<OpenOrderDto>();

        // Orders of type StopLossTakeProfit are left out; the rest are mapped with their
        // contracts.
        orders.AddRange(response.Order.Where(x => x.OrderType != ProtoOAOrderType.StopLossTakeProfit).Select(x => CtraderTrading.ToOpenOrder(x, session.Account, GetContract(session, x.TradeData.SymbolId))));

        return orders;
    }

    public async Task<IReadOnlyList<ExecutionDto>> GetExecutionsAsync(CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        var now = _time.GetLocalNow();
        // Midnight of the local day, in the time provider's offset: at 14:30 +02:00, the start is
        // 00:00 +02:00 of the same day.
        var start = new DateTimeOffset(now.Date, now.Offset);

        // A single request capped at 1000 rows, without the paging GetDealsAsync does.
        var response = await session.Connection.RequestAsync<ProtoOADealListRes>(
            new ProtoOADealListReq
            {
                CtidTraderAccountId = session.AccountId,
                FromTimestamp = CtraderUnits.ToMilliseconds(start),
                ToTimestamp = CtraderUnits.ToMilliseconds(now),
                MaxRows = 1000,
            },
            historical: true,
            cancellationToken);

        var executions = new List<ExecutionDto>();

        // Only fills are kept, sorted by execution time.
        executions.AddRange(response.Deal.Where(CtraderTrading.IsFill).OrderBy(x => x.ExecutionTimestamp).Select(x => CtraderTrading.ToExecution(x, session.Account, GetContract(session, x.SymbolId))));

        return executions;
    }

    public async Task<IReadOnlyList<ExecutionDto>> GetPastExecutionsAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        // The deals come back de-duplicated and in time order, so only the fill filter is applied
        // here.
        var deals = await GetDealsAsync(session, from, to, cancellationToken);

        var executions = new List<ExecutionDto>();

        executions.AddRange(deals.Where(CtraderTrading.IsFill).Select(x => CtraderTrading.ToExecution(x, session.Account, GetContract(session, x.SymbolId))));

        return executions;
    }

    public async Task<AccountHistoryDto> GetAccountHistoryAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
    {
        var session = GetSession();

        var deals = await GetDealsAsync(session, from, to, cancellationToken);
        var cash = new List<ProtoOADepositWithdraw>();

        // Cash flows use the same windows as deals, with one request per window and no paging.
        foreach (var (start, end) in CtraderAccountHistory.GetWindows(from, to))
        {
            cash.AddRange(
                (await session.Connection.RequestAsync<ProtoOACashFlowHistoryListRes>(
                    new ProtoOACashFlowHistoryListReq
                    {
                        CtidTraderAccountId = session.AccountId,
                        FromTimestamp = CtraderUnits.ToMilliseconds(start),
                        ToTimestamp = CtraderUnits.ToMilliseconds(end),
                    },
                    historical: true,
                    cancellationToken))
                .DepositWithdraw);
        }

        // The session's money digits are used for every deal and cash-flow conversion below.
        var digits = session.MoneyDigits;

        _logger.LogDebug("Account history read: {Deals} deals, {CashFlows} cash flows", deals.Count, cash.Count);

        // Balance points from deals and from cash flows are merged and sorted by time. OfType
        // drops any null results, on the balance side and on the cash-movement side alike.
        return new AccountHistoryDto
        {
            Account = session.Account,
            Currency = session.AccountState.Currency,
            Balances = new List<AccountBalancePointDto>(
                    deals.Select(x => CtraderAccountHistory.ToBalance(x, digits)).OfType<AccountBalancePointDto>()
                    .Concat(cash.Select(x => CtraderAccountHistory.ToBalance(x, digits)))
                    .OrderBy(x => x.Time))
                .AsReadOnly(),
            CashMovements = new List<AccountCashMovementDto>(cash.Select(x => CtraderAccountHistory.ToMovement(x, digits)).OfType<AccountCashMovementDto>()
                    .OrderBy(x => x.Time))
                .AsReadOnly(),
        };
    }

    // An answer holds one page at most, so each window is asked again from just after the latest deal received until
    // the answer reports no more, comes back empty or makes no progress
    private static async Task<List<ProtoOADeal>> GetDealsAsync(CtraderSession session, DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken)
    {
        // Pages may overlap at their edges, so every deal is kept once by its id
        var deals = new Dictionary<long, ProtoOADeal>();

        // The period is asked window by window, each paged forward from its start
        foreach (var (start, end) in CtraderAccountHistory.GetWindows(from, to))
        {
            // Each window starts its paging at its own start.
            var pageStart = start;

            for (int page = 0; page < 40; page++)
            {
                var response = await session.Connection.RequestAsync<ProtoOADealListRes>(
                    new ProtoOADealListReq
                    {
                        CtidTraderAccountId = session.AccountId,
                        FromTimestamp = CtraderUnits.ToMilliseconds(pageStart),
                        ToTimestamp = CtraderUnits.ToMilliseconds(end),
                        MaxRows = 1000,
                    },
                    historical: true,
                    cancellationToken);

                foreach (var deal in response.Deal)
                {
                    // Indexing by DealId makes a repeated deal replace its earlier copy rather
                    // than add a second one.
                    deals[deal.DealId] = deal;
                }

                if (!response.HasMore || response.Deal.Count == 0)
                {
                    break;
                }

                // The next page starts 1 ms after the latest deal seen: if the latest is at 4200
                // ms, the next page asks from 4201 ms.
                var next = CtraderUnits.FromMilliseconds(response.Deal.Max(x => x.ExecutionTimestamp) + 1);

                // A next start that is not past pageStart would only ask for the same page again,
                // and one at or past end means the window is done.
                if (next <= pageStart || next >= end)
                {
                    break;
                }

                pageStart = next;
            }
        }

        // Deals from all windows are sorted by execution time at the end, since dictionary order
        // does not follow it.
        return deals.Values.OrderBy(x => x.ExecutionTimestamp).ToList();
    }

    public bool IsOwnOrder(OpenOrderDto order)
    {
        return true;
    }

    public async Task<PlacedOrderDto> PlaceOrderAsync(ContractDto contract, OrderDto order, CancellationToken cancellationToken = default)
    {
        var session = GetSession();
        // The symbol id is resolved first, and the full symbol gives the price digits the request
        // is built with.
        var symbolId = Resolve(session, contract);
        var symbol = await GetFullSymbolAsync(session, symbolId, cancellationToken);

        // A market order's stop loss and take profit are set against the price it would fill at: the ask for a buy,
        // the bid for a sell
        decimal? worstPrice = null;
        // Only a market order with a stop loss or take profit reads a quote; every other order
        // passes a null price.
        if (order.OrderType == Contracts.Enums.OrderType.Market)
        {
            if (order.StopLoss is not null || order.TakeProfit is not null)
            {
                var ticks = await GetMarketDataSnapshotAsync(contract, cancellationToken);
                var side = order.Action == Contracts.Enums.OrderAction.Buy ? Contracts.Enums.QuoteField.Ask : Contracts.Enums.QuoteField.Bid;

                // If the snapshot holds no quote for that side, worstPrice stays null.
                worstPrice = (decimal?)ticks.FirstOrDefault(x => x.Field == side)?.Price;
            }
        }

        var request = CtraderTrading.ToNewOrder(session.AccountId, symbolId, symbol.Digits, order, worstPrice, _time.GetUtcNow());

        // The account is masked before it is logged.
        _logger.LogInformation("cTrader order: {Side} {Type} {Symbol}, account {Account}", request.TradeSide, request.OrderType, contract.Symbol, LogRedactionHelpers.MaskAccount(session.Account));

        return await SendOrderRequestAsync(session, request, cancellationToken);
    }
}
