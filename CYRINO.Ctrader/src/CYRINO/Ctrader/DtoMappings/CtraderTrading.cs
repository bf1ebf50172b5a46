/*
 * Converts between cTrader Open API messages and the workstation's DTOs in both directions.
 * Incoming positions, orders, execution events and deals become DTOs, and outgoing order and amend
 * DTOs become Open API requests. Volumes, relative prices, money amounts and timestamps go through
 * CtraderUnits, so volumes in hundredths of a unit become decimal units and back again. Status is
 * mapped two ways: one mapping reads order snapshots and the other reads execution events, and
 * both feed IsDone. The request builders check their input and throw through Refused, which gives
 * a Rejected BrokerRequestException, instead of building a request cTrader could not take.
 */
using System.Globalization;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// Identifiers, sides, and order/execution mapping between cTrader Open API and workstation contracts.
/// </summary>
internal static class CtraderTrading
{
    /// <summary>
    /// Ids are written with the invariant culture, so the text never picks up the current culture's
    /// formatting, and ParseId reads the same form back.
    /// </summary>
    public static string GetId(this long id) => id.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// NumberStyles.None allows no sign, whitespace or separators, so "-5", " 5" and "1,000" give
    /// null, as do "0" and values past long's range, while "42" gives 42.
    /// </summary>
    public static long? ParseId(string id) => long.TryParse(id, NumberStyles.None, CultureInfo.InvariantCulture, out var parsed) && parsed > 0 ? parsed : null;
    /// <summary>
    /// Any side other than Buy reads as "SELL".
    /// </summary>
    public static string GetSide(ProtoOATradeSide side) => side == ProtoOATradeSide.Buy ? "BUY" : "SELL";

    /// <summary>
    /// A short position carries a negative quantity, and a position whose status is not open
    /// reports quantity 0 while keeping its price and protections. For example, a sell with volume
    /// 150000 gives Quantity -1500. A missing or zero stop-loss or take-profit becomes null.
    /// </summary>
    public static PositionDto ToPosition(ProtoOAPosition position, string account, ContractDto contract)
    {
        var volume = CtraderUnits.ToUnits(position.TradeData.Volume);
        var open = position.PositionStatus == ProtoOAPositionStatus.PositionStatusOpen;
        return new PositionDto
        {
            Account = account,
            PositionId = GetId(position.PositionId),
            Symbol = contract.Symbol,
            SecurityType = contract.SecurityType,
            Currency = contract.Currency,
            Exchange = contract.Exchange,
            Quantity = open ? (position.TradeData.TradeSide == ProtoOATradeSide.Sell ? -volume : volume) : 0,
            AverageCost = position.HasPrice ? position.Price : 0,
            StopLoss = position.HasStopLoss && position.StopLoss > 0 ? position.StopLoss : null,
            TakeProfit = position.HasTakeProfit && position.TakeProfit > 0 ? position.TakeProfit : null,
            Contract = contract
        };
    }

    /// <summary>cTrader's order type in the workstation's terms, or null where the workstation has none for it.</summary>
    public static OrderType? GetType(ProtoOAOrderType type) => type switch
    {
        ProtoOAOrderType.Market or ProtoOAOrderType.MarketRange => OrderType.Market,
        ProtoOAOrderType.Limit => OrderType.Limit,
        ProtoOAOrderType.Stop => OrderType.Stop,
        ProtoOAOrderType.StopLimit => OrderType.StopLimit,
        _ => null
    };

    /// <summary>
    /// Order snapshots carry no partial-fill status, so an accepted order with any executed volume
    /// counts as PartiallyFilled. Rejected maps to Cancelled, and expired and cancelled orders map
    /// to PendingCancel, and IsDone treats all three as finished.
    /// </summary>
    public static OrderStatusKind GetStatusKind(ProtoOAOrderStatus status, long executedVolume) => status switch
    {
        ProtoOAOrderStatus.OrderStatusAccepted => executedVolume > 0 ? OrderStatusKind.PartiallyFilled : OrderStatusKind.Working,
        ProtoOAOrderStatus.OrderStatusFilled => OrderStatusKind.Filled,
        ProtoOAOrderStatus.OrderStatusRejected => OrderStatusKind.Cancelled,
        ProtoOAOrderStatus.OrderStatusExpired or ProtoOAOrderStatus.OrderStatusCancelled => OrderStatusKind.PendingCancel,
        _ => OrderStatusKind.Unknown
    };

    /// <summary>
    /// Maps execution event types. Unlisted types give null, and ToStatus then drops the event. A
    /// rejected cancel puts the order back to Working.
    /// </summary>
    public static OrderStatusKind? GetStatusKind(ProtoOAExecutionType type) => type switch
    {
        ProtoOAExecutionType.OrderAccepted or ProtoOAExecutionType.OrderReplaced => OrderStatusKind.Working,
        ProtoOAExecutionType.OrderPartialFill => OrderStatusKind.PartiallyFilled,
        ProtoOAExecutionType.OrderFilled => OrderStatusKind.Filled,
        ProtoOAExecutionType.OrderCancelled or ProtoOAExecutionType.OrderExpired => OrderStatusKind.PendingCancel,
        ProtoOAExecutionType.OrderRejected => OrderStatusKind.Cancelled,
        ProtoOAExecutionType.OrderCancelRejected => OrderStatusKind.Working,
        _ => null
    };

    /// <summary>
    /// PendingCancel counts as terminal here because both mappings send cTrader's cancellations and
    /// expiries to it.
    /// </summary>
    public static bool IsDone(OrderStatusKind kind) =>
        kind is OrderStatusKind.Filled or OrderStatusKind.Cancelled or OrderStatusKind.PendingCancel or OrderStatusKind.Inactive;
    /// <summary>
    /// Any time-in-force without a short code falls back to its enum name.
    /// </summary>
    public static string GetTimeInForceText(ProtoOATimeInForce timeInForce) => timeInForce switch
    {
        ProtoOATimeInForce.GoodTillCancel => "GTC",
        ProtoOATimeInForce.GoodTillDate => "GTD",
        ProtoOATimeInForce.ImmediateOrCancel => "IOC",
        ProtoOATimeInForce.FillOrKill => "FOK",
        ProtoOATimeInForce.MarketOnOpen => "MOO",
        _ => timeInForce.ToString()
    };

    /// <summary>
    /// AuxPrice and StopPrice both take the stop price. Absent or zero prices become null, and
    /// PositionId is an empty string when the order has no position. StatusKind counts an absent
    /// executed volume as 0.
    /// </summary>
    public static OpenOrderDto ToOpenOrder(ProtoOAOrder order, string account, ContractDto contract) => new()
    {
        OrderId = order.OrderId,
        Account = account,
        Symbol = contract.Symbol,
        SecurityType = contract.SecurityType,
        Action = GetSide(order.TradeData.TradeSide),
        IsBuy = order.TradeData.TradeSide == ProtoOATradeSide.Buy,
        Quantity = CtraderUnits.ToUnits(order.TradeData.Volume),
        Filled = order.HasExecutedVolume ? CtraderUnits.ToUnits(order.ExecutedVolume) : 0,
        OrderType = order.OrderType.ToString(),
        LimitPrice = order.HasLimitPrice && order.LimitPrice > 0 ? order.LimitPrice : null,
        AuxPrice = order.HasStopPrice && order.StopPrice > 0 ? order.StopPrice : null,
        StopPrice = order.HasStopPrice && order.StopPrice > 0 ? order.StopPrice : null,
        TimeInForce = GetTimeInForceText(order.TimeInForce),
        Status = order.OrderStatus.ToString(),
        Type = GetType(order.OrderType),
        StatusKind = GetStatusKind(order.OrderStatus, order.HasExecutedVolume ? order.ExecutedVolume : 0),
        PositionId = order.HasPositionId && order.PositionId > 0 ? GetId(order.PositionId) : "",
        StopLoss = GetProtection(order, stopLoss: true),
        TakeProfit = GetProtection(order, stopLoss: false),
        Contract = contract
    };

    /// <summary>
    /// An absolute protection price takes precedence. Otherwise the price is rebuilt from the
    /// relative distance, measured from the limit price or, failing that, the stop price. For
    /// example, a buy limit at 1.10000 with relative stop-loss 500 has a distance of 0.005, which
    /// gives a stop-loss of 1.09500 and, with the same take-profit distance, a take-profit of
    /// 1.10500.
    /// </summary>
    private static double? GetProtection(ProtoOAOrder order, bool stopLoss)
    {
        var absolute = stopLoss ? (order.HasStopLoss ? order.StopLoss : 0) : (order.HasTakeProfit ? order.TakeProfit : 0);
        if (absolute > 0) return absolute;
        var relative = stopLoss ? (order.HasRelativeStopLoss ? order.RelativeStopLoss : 0) : (order.HasRelativeTakeProfit ? order.RelativeTakeProfit : 0);
        var reference = order.HasLimitPrice && order.LimitPrice > 0 ? order.LimitPrice : (order.HasStopPrice && order.StopPrice > 0 ? order.StopPrice : 0);
        if (relative <= 0 || reference <= 0) return null;
        var distance = CtraderUnits.ToPrice(relative);
        var buy = order.TradeData.TradeSide == ProtoOATradeSide.Buy;
        // A buy's stop-loss and a sell's take-profit sit below the reference, and the other two
        // sit above it.
        return stopLoss == buy ? reference - distance : reference + distance;
    }

    /// <summary>
    /// Returns null when the event has no order or its type has no mapping. Remaining is floored at
    /// zero so that an executed volume above the order volume never goes negative. Any error code
    /// goes into WhyHeld.
    /// </summary>
    public static OrderStatusDto? ToStatus(ProtoOAExecutionEvent execution)
    {
        var order = execution.Order;
        if (order == null || GetStatusKind(execution.ExecutionType) is not { } kind) return null;
        var volume = CtraderUnits.ToUnits(order.TradeData.Volume);
        var filled = order.HasExecutedVolume ? CtraderUnits.ToUnits(order.ExecutedVolume) : 0;
        var deal = execution.Deal;
        return new OrderStatusDto
        {
            OrderId = order.OrderId,
            Status = execution.ExecutionType.ToString(),
            Kind = kind,
            Filled = filled,
            Remaining = Math.Max(0, volume - filled),
            AverageFillPrice = order.HasExecutionPrice ? order.ExecutionPrice : 0,
            LastFillPrice = deal != null && deal.HasExecutionPrice ? deal.ExecutionPrice : 0,
            WhyHeld = execution.HasErrorCode ? execution.ErrorCode : string.Empty,
            IsDone = IsDone(kind)
        };
    }

    /// <summary>Whether the deal is a fill or partial fill with volume.</summary>
    public static bool IsFill(ProtoOADeal deal) =>
        deal.DealStatus is ProtoOADealStatus.Filled or ProtoOADealStatus.PartiallyFilled && deal.FilledVolume > 0;

    /// <summary>
    /// Money fields are scaled by the deal's money digits, which default to 2. A close detail with
    /// its own digits uses those for the realized P&amp;L. For example, gross 12345, swap -45 and
    /// commission -100 at 2 digits give 122.00. RealizedPnl is null on deals that close nothing.
    /// </summary>
    public static ExecutionDto ToExecution(ProtoOADeal deal, string account, ContractDto contract)
    {
        var digits = deal.HasMoneyDigits ? deal.MoneyDigits : 2;
        var close = deal.ClosePositionDetail;
        var closeDigits = close?.HasMoneyDigits == true ? close.MoneyDigits : digits;
        var isBuy = deal.TradeSide == ProtoOATradeSide.Buy;
        return new ExecutionDto
        {
            ExecId = GetId(deal.DealId),
            Time = CtraderUnits.FromMilliseconds(deal.ExecutionTimestamp),
            Account = account,
            Broker = BrokerKind.CTrader,
            InstrumentKey = contract.InstrumentKey,
            Symbol = contract.Symbol,
            LocalSymbol = contract.LocalSymbol,
            SecurityType = contract.SecurityType,
            Side = GetSide(deal.TradeSide),
            Action = isBuy ? OrderAction.Buy : OrderAction.Sell,
            Shares = CtraderUnits.ToUnits(deal.FilledVolume),
            Price = deal.HasExecutionPrice ? deal.ExecutionPrice : 0,
            // The fee is an expense whatever sign cTrader put it on; the P&L keeps its own.
            Commission = deal.HasCommission ? (double)Math.Abs(CtraderUnits.ToMoney(deal.Commission, digits)) : null,
            RealizedPnl = close == null ? null :
                (double)CtraderUnits.ToMoney(close.GrossProfit + close.Swap + close.Commission, closeDigits),
            Exchange = contract.Exchange,
            OrderId = deal.OrderId,
            PositionId = GetId(deal.PositionId),
            Contract = contract
        };
    }

    /// <summary>
    /// Checks run in order: cash sizing, then order type, then time-in-force, then protections, so
    /// the first problem found is the one reported. Quantity goes through ToCents, which drops the
    /// sign and rounds, so 1.5 becomes 150. The caller supplies now, and it is used only for the
    /// expiry check.
    /// </summary>
    public static ProtoOANewOrderReq ToNewOrder(long accountId, long symbolId, int digits, OrderDto order, decimal? entryPrice, DateTimeOffset now)
    {
        if (order.CashQuantity != null) throw Refused("cTrader orders are sized in units or lots, not cash.");
        var request = new ProtoOANewOrderReq
        {
            CtidTraderAccountId = accountId,
            SymbolId = symbolId,
            TradeSide = order.Action == OrderAction.Buy ? ProtoOATradeSide.Buy : ProtoOATradeSide.Sell,
            Volume = CtraderUnits.ToCents(order.Quantity),
            Label = "Limitless Workstation"
        };
        switch (order.OrderType)
        {
            case OrderType.Market: request.OrderType = ProtoOAOrderType.Market; break;
            case OrderType.Limit: request.OrderType = ProtoOAOrderType.Limit; request.LimitPrice = (double)Require(order.LimitPrice, "limit"); break;
            case OrderType.Stop: request.OrderType = ProtoOAOrderType.Stop; request.StopPrice = (double)Require(order.StopPrice, "stop"); break;
            case OrderType.StopLimit:
                request.OrderType = ProtoOAOrderType.StopLimit;
                // Both prices must be positive before the slippage is worked out. For example, a
                // stop at 1.10000 and a limit at 1.10050 with 5 digits give a point of 0.00001 and
                // so 50 points, whichever side the limit is on.
                var stop = Require(order.StopPrice, "stop");
                var limit = Require(order.LimitPrice, "limit");
                request.StopPrice = (double)stop;
                // cTrader takes a stop-limit order's limit as a slippage in points from the stop price.
                request.SlippageInPoints = (int)Math.Round(Math.Abs(limit - stop) / CtraderUnits.GetPoint(digits));
                break;
            default: throw Refused($"cTrader has no {order.OrderType} order.");
        }
        // A market order sends no time-in-force unless it is FOK, so GTC, IOC and GTD on a market
        // order pass silently.
        if (order.OrderType == OrderType.Market)
        {
            // Of the time-in-force choices, only FOK is passed on for market orders.
            if (order.TimeInForce == TimeInForce.Fok) request.TimeInForce = ProtoOATimeInForce.FillOrKill;
        }
        else
        {
            // Pending orders take only these four choices, and any other value throws.
            switch (order.TimeInForce)
            {
                case TimeInForce.Gtc: request.TimeInForce = ProtoOATimeInForce.GoodTillCancel; break;
                case TimeInForce.Ioc: request.TimeInForce = ProtoOATimeInForce.ImmediateOrCancel; break;
                case TimeInForce.Fok: request.TimeInForce = ProtoOATimeInForce.FillOrKill; break;
                case TimeInForce.Gtd:
                    if (order.ExpiresAt is not { } expiresAt) throw Refused("A good-till-date order needs an expiry.");
                    // An expiry equal to now is refused along with past ones.
                    if (expiresAt <= now) throw Refused("A good-till-date order's expiry must be in the future.");
                    request.TimeInForce = ProtoOATimeInForce.GoodTillDate;
                    request.ExpirationTimestamp = CtraderUnits.ToMilliseconds(expiresAt);
                    break;
                default: throw Refused($"cTrader has no {order.TimeInForce.ToString().ToUpperInvariant()} orders: use GTC or GTD.");
            }
        }

        // Protections. cTrader takes a market order's as distances it fills against the quote, so the entry
        // price is needed for those; on pending orders they are absolute prices.
        if (order.StopLoss != null || order.TakeProfit != null)
        {
            // ToRelative drops the sign, so only the distance is sent. For example, an entry of
            // 1.10000 and a stop of 1.09500 give 500. Without a quote there is no entry price to
            // measure from, so the order is refused.
            if (order.OrderType == OrderType.Market)
            {
                if (entryPrice == null) throw Refused("cTrader needs a quote to place a market order's stop-loss or take-profit: open a quote for the symbol first.");
                var entry = entryPrice.Value;
                if (order.StopLoss is { } stopLoss) request.RelativeStopLoss = CtraderUnits.ToRelative(entry - stopLoss);
                if (order.TakeProfit is { } takeProfit) request.RelativeTakeProfit = CtraderUnits.ToRelative(takeProfit - entry);
            }
            else
            {
                if (order.StopLoss is { } stopLoss) request.StopLoss = (double)stopLoss;
                if (order.TakeProfit is { } takeProfit) request.TakeProfit = (double)takeProfit;
            }
        }
        // The flag is set only when true and otherwise left at the request's default.
        if (order.TrailingStopLoss) request.TrailingStopLoss = true;
        return request;
    }

    /// <summary>
    /// Refuses null, zero and negative prices alike.
    /// </summary>
    private static decimal Require(decimal? price, string name)
    {
        if (price is not > 0) throw Refused($"A {name} price is needed.");
        return price.Value;
    }

    /// <summary>
    /// Quantity, limit and stop are set only when the change carries them. A limit change is
    /// allowed only on plain limit orders. The order's current stop-loss and take-profit, when
    /// positive, are copied into every amend, so they are sent again with their existing values.
    /// </summary>
    public static ProtoOAAmendOrderReq ToAmendOrder(long accountId, OpenOrderDto order, OrderChangeDto change)
    {
        var request = new ProtoOAAmendOrderReq { CtidTraderAccountId = accountId, OrderId = order.OrderId };
        if (change.Quantity is { } quantity) request.Volume = CtraderUnits.ToCents(quantity);
        if (change.LimitPrice is { } limit)
        {
            if (order.Type != OrderType.Limit) throw Refused("cTrader moves a stop-limit order's limit with its stop price; change the stop.");
            request.LimitPrice = (double)limit;
        }
        if (change.StopPrice is { } stop) request.StopPrice = (double)stop;
        if (order.StopLoss is { } stopLoss && stopLoss > 0) request.StopLoss = stopLoss;
        if (order.TakeProfit is { } takeProfit && takeProfit > 0) request.TakeProfit = takeProfit;
        return request;
    }

    /// <summary>
    /// Every refusal from these mappings has the Rejected kind.
    /// </summary>
    private static BrokerRequestException Refused(string message) => new(BrokerErrorKind.Rejected, message);
}
