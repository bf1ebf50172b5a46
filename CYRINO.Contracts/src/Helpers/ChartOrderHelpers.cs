/*
 * Builds the draggable price lines for open orders and for position stop-loss and take-profit
 * levels, and turns a chart click into an order draft. Each line gets an id, and an optional
 * pending (Id, Price) pair is matched against it. The matching line shows the requested price and
 * keeps its current one in PendingFromPrice. For a click, GetClickOrderType picks limit or stop
 * against the last price and CanOrderFromChart rules out unsuitable targets. SnapToTick and
 * GetDecimals then round the price to the contract's increment.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Contracts.Helpers;

public static class ChartOrderHelpers
{
    public static IReadOnlyList<ChartOrderLineDto> GetOrderLines(
        IEnumerable<OpenOrderDto> orders,
        string instrumentId,
        string? account,
        Func<OpenOrderDto, string?> getMoveBlock,
        (string Id, double Price)? pending = null)
    {
        var lines = new List<ChartOrderLineDto>();
        // An empty instrument id yields no lines.
        if (instrumentId.Length == 0)
            return lines;

        foreach (var order in orders)
        {
            // Orders for other instruments, for other accounts when an account is given, and
            // finished orders are skipped.
            if (ContractHelpers.GetInstrumentId(order.Contract) != instrumentId ||
                account != null && order.Account != account ||
                OrderHelpers.IsDone(order.StatusKind))
            {
                continue;
            }

            // The callback's reason wins; without one, the limit line of any order whose type is
            // not Limit is blocked with OVC_015.
            var block = getMoveBlock(order) ??
                (order.Type.GetValueOrDefault() == OrderType.Limit
                    ? null
                    : OrderValidationCodes.OVC_015.GetValidationMessage());
            if (order.LimitPrice is { } limit and > 0)
                lines.Add(ToLine(order, limit, false, block, pending));

            // A stop price line is always blocked from moving. An order with both prices gets two
            // lines, kept apart by the limit and stop suffixes in their ids.
            if (order.StopPrice is { } stop and > 0)
                lines.Add(ToLine(order, stop, true, OrderValidationCodes.OVC_015.GetValidationMessage(), pending));
        }

        return lines;
    }

    public static IReadOnlyList<ChartOrderLineDto> GetProtectionLines(
        IEnumerable<PositionDto> positions,
        string instrumentId,
        string? account,
        BrokerCapabilities capabilities,
        (string Id, double Price)? pending = null)
    {
        var lines = new List<ChartOrderLineDto>();
        // Protection lines need broker support for stop-loss and take-profit.
        if (instrumentId.Length == 0 ||
            !capabilities.HasFlag(BrokerCapabilities.StopLossTakeProfit))
        {
            return lines;
        }

        foreach (var position in positions)
        {
            // Flat positions have nothing to protect and are skipped.
            if (position.Quantity == 0 ||
                !PositionHelpers.IsOfInstrument(position, instrumentId) ||
                account != null && position.Account != account)
            {
                continue;
            }

            var block = OrderHelpers.GetCloseBlock(position, capabilities)?.GetValidationMessage();
            if (position.StopLoss is { } stopLoss and > 0)
                lines.Add(ToProtectionLine(position, stopLoss, true, block, pending));

            if (position.TakeProfit is { } takeProfit and > 0)
                lines.Add(ToProtectionLine(position, takeProfit, false, block, pending));
        }

        return lines;
    }

    public static string GetProtectionLineId(PositionDto position, bool isStopLoss)
    {
        // The id takes the form "position|<key>|sl" or "position|<key>|tp", which is the form
        // pending ids are matched against.
        return "position|" + PositionHelpers.GetKey(position) + "|" + (isStopLoss ? "sl" : "tp");
    }

    public static (decimal? StopLoss, decimal? TakeProfit) GetMovedProtection(
        PositionDto position,
        bool isStopLoss,
        double price)
    {
        // Moving one level keeps the other level as it is, converted to decimal.
        return isStopLoss
            ? ((decimal?)price, ToDecimal(position.TakeProfit))
            : (ToDecimal(position.StopLoss), (decimal?)price);
    }

    static decimal? ToDecimal(double? value)
    {
        return value is { } x ? (decimal)x : null;
    }

    static ChartOrderLineDto ToProtectionLine(
        PositionDto position,
        double price,
        bool isStopLoss,
        string? block,
        (string Id, double Price)? pending)
    {
        var id = GetProtectionLineId(position, isStopLoss);
        var waiting = pending is { } p && p.Id == id;
        // A short position closes with a buy and a long one with a sell, so the quantity is shown
        // unsigned.
        var buy = position.Quantity < 0;

        return new ChartOrderLineDto
        {
            Id = id,
            Action = buy ? "BUY" : "SELL",
            IsBuy = buy,
            Quantity = Math.Abs(position.Quantity),
            OrderType = isStopLoss ? "SL" : "TP",
            Price = waiting ? pending!.Value.Price : price,
            IsStopPrice = isStopLoss,
            MoveBlockedReason = block,
            PendingFromPrice = waiting ? price : null,
            PositionKey = PositionHelpers.GetKey(position),
            PositionId = position.PositionId,
            IsStopLoss = isStopLoss
        };
    }

    public static string GetLineId(OpenOrderDto order, bool isStopPrice = false)
    {
        // PermId 123, ClientId 1 and OrderId 7 give "123:1:7:limit" or "123:1:7:stop".
        return $"{order.PermId}:{order.ClientId}:{order.OrderId}:{(isStopPrice ? "stop" : "limit")}";
    }

    /// <summary>
    /// Rounds a chart price to the nearest increment, never below one increment (a buy stop cannot be 0).
    /// A non-positive or invalid increment leaves the price untouched.
    /// </summary>
    public static double SnapToTick(double price, double tick)
    {
        if (!(tick > 0) || !double.IsFinite(tick) || !double.IsFinite(price))
            return price;

        // Price 100.07 with tick 0.05 gives 2001.4 ticks, rounded to 2001, which makes 100.05.
        // Price 0.01 would round to 0 ticks and is raised to 1 tick, which makes 0.05. The final
        // rounding to the tick's decimals removes floating point residue.
        var ticks = Math.Max(1, Math.Round(price / tick, MidpointRounding.AwayFromZero));
        return Math.Round(ticks * tick, GetDecimals(tick));
    }

    /// <summary>
    /// A buy at or below the market and a sell at or above it are limits; the other side of the
    /// market takes a stop.
    /// </summary>
    public static OrderType GetClickOrderType(OrderAction action, double price, double lastPrice)
    {
        var through = action == OrderAction.Buy
            ? price <= lastPrice
            : price >= lastPrice;

        return through ? OrderType.Limit : OrderType.Stop;
    }

    public static bool CanOrderFromChart(this ContractDto? contract, OrderType type, BrokerCapabilities capabilities)
    {
        // Stop-type orders also need the broker's stop order support.
        return contract != null &&
               ContractHelpers.IsResolved(contract) &&
               // An index is not an order target.
               contract.SecurityType != "IND" &&
               (!OrderHelpers.IsStopType(type) || BrokerCapabilityHelpers.Supports(capabilities, BrokerCapabilities.StopOrders));
    }

    public static string GetClickOrderLabel(OrderAction action, OrderType type, double price, double tick)
    {
        // Buy, Limit, price 100.07 and tick 0.05 give "Buy Limit @ 100.05".
        return $"{(action == OrderAction.Buy ? "Buy" : "Sell")} {(type == OrderType.Stop ? "Stop" : "Limit")} @ {FormatTickPrice(SnapToTick(price, tick), tick)}";
    }

    /// <summary>The order a click at this price would place, or null where it cannot be from the chart.</summary>
    public static OrderDraftDto? GetClickOrderDraft(
        ContractDto? contract,
        string? account,
        OrderAction action,
        double? price,
        double? lastPrice,
        double tick,
        BrokerCapabilities capabilities)
    {
        // A positive, finite click price and a positive last price are needed to choose a side of
        // the market.
        if (price is not { } raw || raw <= 0 || !double.IsFinite(raw) || lastPrice is not > 0)
            return null;

        var type = GetClickOrderType(action, raw, lastPrice.Value);
        // The type is chosen first, so a click that calls for a stop returns null where stops are
        // not supported.
        if (!CanOrderFromChart(contract, type, capabilities))
            return null;

        var snapped = SnapToTick(raw, tick);
        // An invalid tick falls back to 10 decimals, and 28 is the most decimal places a decimal
        // can round to.
        var decimals = tick > 0 && double.IsFinite(tick) ? GetDecimals(tick) : 10;
        var value = Math.Round((decimal)snapped, Math.Min(decimals, 28));
        var side = action == OrderAction.Buy ? "buy" : "sell";
        var kind = type == OrderType.Stop ? "stop" : "limit";

        return new OrderDraftDto
        {
            Contract = contract!,
            Account = account ?? string.Empty,
            Action = action,
            OrderType = type,
            LimitPrice = type == OrderType.Limit ? value : null,
            StopPrice = type == OrderType.Stop ? value : null,
            Note = $"{ContractHelpers.GetDisplayName(contract!)} {side} {kind} at {FormatTickPrice(snapped, tick)} from the chart (last {FormatTickPrice(lastPrice.Value, tick)}). Set the size, review, then send."
        };
    }

    static string FormatTickPrice(double price, double tick)
    {
        // At least two decimals are shown: tick 0.25 gives N2 and tick 0.0001 gives N4.
        return price.ToString("N" + Math.Max(2, tick > 0 && double.IsFinite(tick) ? GetDecimals(tick) : 2).ToString(CultureInfo.InvariantCulture), CultureInfo.CurrentCulture);
    }

    /// <summary>Decimal places an increment implies, at most 10 where floating point noise takes over.</summary>
    public static int GetDecimals(double tick)
    {
        // Tick 0.25 gives 0.25 at i=0, 2.5 at i=1 and the whole number 25 at i=2, so the result is
        // 2.
        for (var i = 0; i < 10; i++)
        {
            var scaled = tick * Math.Pow(10, i);
            if (Math.Abs(scaled - Math.Round(scaled)) < 1e-9 * Math.Max(1, scaled))
                return i;
        }

        return 10;
    }

    static ChartOrderLineDto ToLine(
        OpenOrderDto order,
        double price,
        bool isStopPrice,
        string? block,
        (string Id, double Price)? pending)
    {
        var id = GetLineId(order, isStopPrice);
        var waiting = pending is { } p && p.Id == id;

        return new ChartOrderLineDto
        {
            Id = id,
            OrderId = order.OrderId,
            PermId = order.PermId,
            Action = order.Action,
            IsBuy = order.IsBuy,
            Quantity = Math.Max(0, order.Quantity - order.Filled),
            OrderType = order.OrderType,
            Price = waiting ? pending!.Value.Price : price,
            IsStopPrice = isStopPrice,
            MoveBlockedReason = block,
            PendingFromPrice = waiting ? price : null
        };
    }
}
