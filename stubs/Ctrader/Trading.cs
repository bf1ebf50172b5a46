// Stand-in for the cTrader Open API order handling: fills, positions, stop-loss/take-profit, balance and history (part of stubs/Ctrader).
using CYRINO.Ctrader;
using Google.Protobuf;

namespace CtraderStub;

/// <summary>Orders, fills against the current quote, positions, balance and the account's history.</summary>
public static class Trading
{
    private static long NowMs => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

    public static bool Answer(Broker broker, Session s, Account acc, IMessage message, string? id, out IMessage? reply)
    {
        long ctid = acc.Info.CtidTraderAccountId;
        reply = null;
        switch (message)
        {
            case ProtoOAReconcileReq:
                var reconcile = new ProtoOAReconcileRes { CtidTraderAccountId = ctid };
                reconcile.Position.AddRange(acc.Positions.Values);
                reconcile.Order.AddRange(acc.Orders.Values);
                reply = reconcile;
                return true;
            case ProtoOANewOrderReq r:
                Place(broker, s, acc, r, id);
                return true;
            case ProtoOAAmendOrderReq r:
                var order = Order(acc, r.OrderId);
                if (r.HasVolume) order.TradeData.Volume = CheckVolume(broker.Symbol(order.TradeData.SymbolId, true), r.Volume);
                if (r.HasLimitPrice) order.LimitPrice = r.LimitPrice;
                if (r.HasStopPrice) order.StopPrice = r.StopPrice;
                if (r.HasExpirationTimestamp) order.ExpirationTimestamp = r.ExpirationTimestamp;
                if (r.HasStopLoss) order.StopLoss = r.StopLoss;
                if (r.HasTakeProfit) order.TakeProfit = r.TakeProfit;
                if (r.HasRelativeStopLoss) order.RelativeStopLoss = r.RelativeStopLoss;
                if (r.HasRelativeTakeProfit) order.RelativeTakeProfit = r.RelativeTakeProfit;
                order.UtcLastUpdateTimestamp = NowMs;
                broker.Publish(acc, Event(acc, ProtoOAExecutionType.OrderReplaced, order), s, id);
                return true;
            case ProtoOACancelOrderReq r:
                var cancelled = Order(acc, r.OrderId);
                acc.Orders.Remove(r.OrderId);
                cancelled.OrderStatus = ProtoOAOrderStatus.OrderStatusCancelled;
                broker.Publish(acc, Event(acc, ProtoOAExecutionType.OrderCancelled, cancelled), s, id);
                return true;
            case ProtoOAAmendPositionSLTPReq r:
                var position = Position(acc, r.PositionId);
                if (r.HasStopLoss) position.StopLoss = r.StopLoss;
                if (r.HasTakeProfit) position.TakeProfit = r.TakeProfit;
                if (r.HasTrailingStopLoss) position.TrailingStopLoss = r.TrailingStopLoss;
                broker.Publish(acc, new ProtoOAExecutionEvent { CtidTraderAccountId = ctid, ExecutionType = ProtoOAExecutionType.OrderReplaced, Position = position }, s, id);
                return true;
            case ProtoOAClosePositionReq r:
                var open = Position(acc, r.PositionId);
                if (r.Volume <= 0 || r.Volume > open.TradeData.Volume) throw new Refusal("TRADING_BAD_VOLUME", "The volume exceeds the position.", true);
                Close(broker, acc, open, r.Volume, s, id);
                return true;
            case ProtoOADealListReq r:
                var deals = acc.Deals.Where(d => d.ExecutionTimestamp >= r.FromTimestamp && d.ExecutionTimestamp <= r.ToTimestamp).ToList();
                int max = r.MaxRows > 0 ? r.MaxRows : 1000;
                var dealRes = new ProtoOADealListRes { CtidTraderAccountId = ctid, HasMore = deals.Count > max };
                dealRes.Deal.AddRange(deals.Take(max));
                reply = dealRes;
                return true;
            case ProtoOACashFlowHistoryListReq r:
                var cash = new ProtoOACashFlowHistoryListRes { CtidTraderAccountId = ctid };
                cash.DepositWithdraw.AddRange(acc.Cash.Where(c => c.ChangeBalanceTimestamp >= r.FromTimestamp && c.ChangeBalanceTimestamp <= r.ToTimestamp));
                reply = cash;
                return true;
            case ProtoOAGetPositionUnrealizedPnLReq:
                var pnl = new ProtoOAGetPositionUnrealizedPnLRes { CtidTraderAccountId = ctid, MoneyDigits = 2 };
                pnl.PositionUnrealizedPnL.AddRange(acc.Positions.Values.Select(p => new ProtoOAPositionUnrealizedPnL
                {
                    PositionId = p.PositionId, GrossUnrealizedPnL = Pnl(broker, acc, p), NetUnrealizedPnL = Pnl(broker, acc, p)
                }));
                reply = pnl;
                return true;
        }
        return false;
    }

    /// <summary>Unrealized P&amp;L in cents of the deposit currency, closing at the bid (buy) or ask (sell).</summary>
    public static long Pnl(Broker broker, Account acc, ProtoOAPosition p)
    {
        var x = broker.Market.Find(p.TradeData.SymbolId)!;
        var (bid, ask) = Market.Now(x);
        bool buy = p.TradeData.TradeSide == ProtoOATradeSide.Buy;
        return Money(broker, acc, x, ((buy ? bid : ask) / 100000.0 - p.Price) * (buy ? 1 : -1), p.TradeData.Volume);
    }

    /// <summary>Once a second: expiries, triggered pending orders, stop-loss and take-profit hits.</summary>
    public static void Check(Broker broker, Account acc)
    {
        foreach (var order in acc.Orders.Values.ToList())
        {
            if (order.TimeInForce == ProtoOATimeInForce.GoodTillDate && order.ExpirationTimestamp > 0 && order.ExpirationTimestamp <= NowMs)
            {
                acc.Orders.Remove(order.OrderId);
                order.OrderStatus = ProtoOAOrderStatus.OrderStatusExpired;
                broker.Publish(acc, Event(acc, ProtoOAExecutionType.OrderExpired, order));
                continue;
            }
            var (bid, ask) = Quote(broker, order.TradeData.SymbolId);
            bool buy = order.TradeData.TradeSide == ProtoOATradeSide.Buy;
            // A stop-limit order is hit on the same test as a stop order and then fills in full at
            // the current quote with no bound on slippage; cTrader executes a triggered stop-limit
            // order only within its slippage range.
            bool hit = order.OrderType switch
            {
                ProtoOAOrderType.Limit => buy ? ask <= order.LimitPrice : bid >= order.LimitPrice,
                ProtoOAOrderType.Stop or ProtoOAOrderType.StopLimit => buy ? ask >= order.StopPrice : bid <= order.StopPrice,
                _ => false
            };
            if (hit) Fill(broker, acc, order);
        }
        foreach (var p in acc.Positions.Values.ToList())
        {
            var (bid, ask) = Quote(broker, p.TradeData.SymbolId);
            bool buy = p.TradeData.TradeSide == ProtoOATradeSide.Buy;
            double close = buy ? bid : ask;
            // The stop loss stays where it was set even when TrailingStopLoss is true; cTrader
            // moves a trailing stop as the price goes in the position's favour.
            bool stop = p.StopLoss > 0 && (buy ? close <= p.StopLoss : close >= p.StopLoss);
            bool take = p.TakeProfit > 0 && (buy ? close >= p.TakeProfit : close <= p.TakeProfit);
            if (stop || take) Close(broker, acc, p, p.TradeData.Volume, null, null);
        }
    }

    private static void Place(Broker broker, Session s, Account acc, ProtoOANewOrderReq r, string? id)
    {
        var x = broker.Symbol(r.SymbolId, true);
        CheckVolume(x, r.Volume);
        // MarketRange is filled like a plain market order: the request's base slippage price and
        // range are never read, whereas cTrader fills such an order only within that range.
        bool market = r.OrderType is ProtoOAOrderType.Market or ProtoOAOrderType.MarketRange;
        bool priced = r.OrderType switch
        {
            ProtoOAOrderType.Limit => r.HasLimitPrice,
            ProtoOAOrderType.Stop or ProtoOAOrderType.StopLimit => r.HasStopPrice,
            _ => market
        };
        if (!priced) throw new Refusal("TRADING_BAD_PRICES", "A limit order needs a limit price and a stop order a stop price.", true);
        if (r.HasPositionId) Position(acc, r.PositionId);
        var order = new ProtoOAOrder
        {
            OrderId = broker.NextId(), OrderType = r.OrderType, OrderStatus = ProtoOAOrderStatus.OrderStatusAccepted, UtcLastUpdateTimestamp = NowMs,
            TimeInForce = r.HasTimeInForce ? r.TimeInForce : market ? ProtoOATimeInForce.ImmediateOrCancel : ProtoOATimeInForce.GoodTillCancel,
            TradeData = new ProtoOATradeData { SymbolId = x.Id, Volume = r.Volume, TradeSide = r.TradeSide, OpenTimestamp = NowMs }
        };
        if (r.HasLabel) order.TradeData.Label = r.Label;
        if (r.HasComment) order.TradeData.Comment = r.Comment;
        if (r.HasLimitPrice) order.LimitPrice = r.LimitPrice;
        if (r.HasStopPrice) order.StopPrice = r.StopPrice;
        if (r.HasExpirationTimestamp) order.ExpirationTimestamp = r.ExpirationTimestamp;
        if (r.HasStopLoss) order.StopLoss = r.StopLoss;
        if (r.HasTakeProfit) order.TakeProfit = r.TakeProfit;
        if (r.HasRelativeStopLoss) order.RelativeStopLoss = r.RelativeStopLoss;
        if (r.HasRelativeTakeProfit) order.RelativeTakeProfit = r.RelativeTakeProfit;
        if (r.HasTrailingStopLoss) order.TrailingStopLoss = r.TrailingStopLoss;
        if (r.HasClientOrderId) order.ClientOrderId = r.ClientOrderId;
        if (r.HasPositionId) order.PositionId = r.PositionId;
        var target = Target(acc, order);
        if (market && (target is null || target.TradeData.TradeSide == r.TradeSide))
        {
            var (bid, ask) = Market.Now(x);
            long margin = Money(broker, acc, x, (r.TradeSide == ProtoOATradeSide.Buy ? ask : bid) / 100000.0 / acc.Info.Leverage, r.Volume);
            if (margin > Free(broker, acc)) throw new Refusal("NOT_ENOUGH_MONEY", "The free margin does not cover the order.", true);
        }
        broker.Publish(acc, Event(acc, ProtoOAExecutionType.OrderAccepted, order), s, id);
        if (market) Fill(broker, acc, order);
        else acc.Orders[order.OrderId] = order;
    }

    private static void Close(Broker broker, Account acc, ProtoOAPosition p, long volume, Session? s, string? id)
    {
        var order = new ProtoOAOrder
        {
            OrderId = broker.NextId(), OrderType = ProtoOAOrderType.Market, OrderStatus = ProtoOAOrderStatus.OrderStatusAccepted,
            TimeInForce = ProtoOATimeInForce.ImmediateOrCancel, PositionId = p.PositionId, ClosingOrder = true, UtcLastUpdateTimestamp = NowMs,
            TradeData = new ProtoOATradeData
            {
                SymbolId = p.TradeData.SymbolId, Volume = volume, OpenTimestamp = NowMs,
                TradeSide = p.TradeData.TradeSide == ProtoOATradeSide.Buy ? ProtoOATradeSide.Sell : ProtoOATradeSide.Buy
            }
        };
        broker.Publish(acc, Event(acc, ProtoOAExecutionType.OrderAccepted, order), s, id);
        Fill(broker, acc, order);
    }

    /// <summary>Fills the whole order at the current quote: opens, adds to, reduces or closes a position and books the deal.</summary>
    private static void Fill(Broker broker, Account acc, ProtoOAOrder order)
    {
        // Every order is filled completely and at once at the current bid or ask, with commission
        // and swap fixed at zero; cTrader can fill partially and books the broker's commission and
        // swap.
        var x = broker.Market.Find(order.TradeData.SymbolId)!;
        var side = order.TradeData.TradeSide;
        long volume = order.TradeData.Volume, now = NowMs;
        var (bid, ask) = Market.Now(x);
        double price = (side == ProtoOATradeSide.Buy ? ask : bid) / 100000.0;
        var deal = new ProtoOADeal
        {
            DealId = broker.NextId(), OrderId = order.OrderId, Volume = volume, FilledVolume = volume, SymbolId = x.Id, CreateTimestamp = now,
            ExecutionTimestamp = now, UtcLastUpdateTimestamp = now, ExecutionPrice = price, TradeSide = side,
            DealStatus = ProtoOADealStatus.Filled, Commission = 0, MoneyDigits = 2
        };
        var p = Target(acc, order);
        if (p is null)
        {
            p = new ProtoOAPosition
            {
                PositionId = broker.NextId(), TradeData = order.TradeData.Clone(), PositionStatus = ProtoOAPositionStatus.PositionStatusOpen,
                Swap = 0, Price = price, Commission = 0, MoneyDigits = 2
            };
            bool buy = side == ProtoOATradeSide.Buy;
            if (order.StopLoss > 0) p.StopLoss = order.StopLoss;
            else if (order.RelativeStopLoss > 0) p.StopLoss = Math.Round(price + (buy ? -1 : 1) * order.RelativeStopLoss / 100000.0, x.Digits);
            if (order.TakeProfit > 0) p.TakeProfit = order.TakeProfit;
            else if (order.RelativeTakeProfit > 0) p.TakeProfit = Math.Round(price + (buy ? 1 : -1) * order.RelativeTakeProfit / 100000.0, x.Digits);
            if (order.TrailingStopLoss) p.TrailingStopLoss = true;
            acc.Positions[p.PositionId] = p;
        }
        else if (p.TradeData.TradeSide == side)
        {
            p.Price = Math.Round((p.Price * p.TradeData.Volume + price * volume) / (p.TradeData.Volume + volume), x.Digits + 1);
            p.TradeData.Volume += volume;
        }
        else
        {
            long closed = Math.Min(volume, p.TradeData.Volume);
            long gross = Money(broker, acc, x, (price - p.Price) * (p.TradeData.TradeSide == ProtoOATradeSide.Buy ? 1 : -1), closed);
            acc.Balance += gross;
            deal.ClosePositionDetail = new ProtoOAClosePositionDetail
            {
                EntryPrice = p.Price, GrossProfit = gross, Swap = 0, Commission = 0, Balance = acc.Balance, ClosedVolume = closed, MoneyDigits = 2
            };
            order.ClosingOrder = true;
            p.TradeData.Volume -= closed;
            if (volume > closed)
            {
                p.TradeData.TradeSide = side;
                p.TradeData.Volume = volume - closed;
                p.Price = price;
            }
            else if (p.TradeData.Volume == 0)
            {
                p.PositionStatus = ProtoOAPositionStatus.PositionStatusClosed;
                acc.Positions.Remove(p.PositionId);
            }
        }
        p.UtcLastUpdateTimestamp = now;
        p.UsedMargin = p.PositionStatus == ProtoOAPositionStatus.PositionStatusOpen
            ? (ulong)Money(broker, acc, x, p.Price / acc.Info.Leverage, p.TradeData.Volume) : 0;
        deal.PositionId = order.PositionId = p.PositionId;
        order.OrderStatus = ProtoOAOrderStatus.OrderStatusFilled;
        order.ExecutedVolume = volume;
        order.ExecutionPrice = price;
        order.UtcLastUpdateTimestamp = now;
        acc.Orders.Remove(order.OrderId);
        acc.Deals.Add(deal);
        var filled = Event(acc, ProtoOAExecutionType.OrderFilled, order);
        filled.Deal = deal;
        filled.Position = p;
        broker.Publish(acc, filled);
    }

    private static ProtoOAPosition? Target(Account acc, ProtoOAOrder order) => order.HasPositionId
        ? acc.Positions.GetValueOrDefault(order.PositionId)
        : acc.Netted ? acc.Positions.Values.FirstOrDefault(p => p.TradeData.SymbolId == order.TradeData.SymbolId) : null;

    /// <summary>A price difference times a volume in cents of units, in cents of the deposit currency.</summary>
    private static long Money(Broker broker, Account acc, SymbolInfo x, double perUnit, long volume) =>
        (long)Math.Round(perUnit * volume / 100.0 * broker.Rate(x.Quote, acc.DepositAssetId) * 100);

    private static long Free(Broker broker, Account acc) =>
        acc.Balance + acc.Positions.Values.Sum(p => Pnl(broker, acc, p) - (long)p.UsedMargin);

    private static (double Bid, double Ask) Quote(Broker broker, long symbolId)
    {
        var (bid, ask) = Market.Now(broker.Market.Find(symbolId)!);
        return (bid / 100000.0, ask / 100000.0);
    }

    private static long CheckVolume(SymbolInfo x, long volume) =>
        volume < x.MinVolume || volume > x.MaxVolume || volume % x.StepVolume != 0
            ? throw new Refusal("TRADING_BAD_VOLUME", $"{x.Name} trades {x.MinVolume}..{x.MaxVolume} in steps of {x.StepVolume} (cents of a unit).", true)
            : volume;

    private static ProtoOAOrder Order(Account acc, long id) =>
        acc.Orders.GetValueOrDefault(id) ?? throw new Refusal("ORDER_NOT_FOUND", $"No pending order {id}.", true);

    private static ProtoOAPosition Position(Account acc, long id) =>
        acc.Positions.GetValueOrDefault(id) ?? throw new Refusal("POSITION_NOT_FOUND", $"No open position {id}.", true);

    private static ProtoOAExecutionEvent Event(Account acc, ProtoOAExecutionType type, ProtoOAOrder order) =>
        new() { CtidTraderAccountId = acc.Info.CtidTraderAccountId, ExecutionType = type, Order = order };
}
