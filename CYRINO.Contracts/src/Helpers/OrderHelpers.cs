/*
 * Static helpers for placing, modifying and closing orders. They check requests against broker
 * capability flags and return a validation code or message (null means allowed), turn requests and
 * positions into order DTOs or change sets, and build one-line text summaries for a person to
 * confirm. The text builders share the number formatters near each one, so sizes and prices render
 * the same everywhere. GetTimeInForces is the single source of allowed time-in-force lists; the
 * block check and the closing order both read it. OnFillsAsync is the only stateful part: it wraps
 * a status stream and keeps its fill-tracking state local to one enumeration.
 */
using System.Globalization;
using DrabeTia.Validation.Contracts;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Stateless; every member is static, and many are extension methods on the order, position,
/// request and enum types.
/// </summary>
public static class OrderHelpers
{
    /// <summary>offsets the client id by 100 and keeps it within 0..32767</summary>
    public static int GetOrderClientId(int clientId) => (clientId + 100) % 32768;

    // isOwn gates the broker cancel side-effect.
    public static bool CanCancel(OpenOrderDto order, bool isOwn) =>
        isOwn && order.StatusKind is not (
            OrderStatusKind.Filled or
            OrderStatusKind.PendingCancel or
            OrderStatusKind.Cancelled or
            OrderStatusKind.ApiCancelled);

    /// <summary>
    /// Inactive counts as done, but PendingCancel does not; GetModifyBlock checks PendingCancel
    /// separately.
    /// </summary>
    public static bool IsDone(this OrderStatusKind kind) =>
        kind is OrderStatusKind.Filled or OrderStatusKind.Cancelled or OrderStatusKind.ApiCancelled or OrderStatusKind.Inactive;

    /// <summary>null when the open order can be changed, else the rejection</summary>
    public static OrderValidationCodes? GetModifyBlock(OpenOrderDto order, bool isOwn, BrokerCapabilities capabilities) =>
        !capabilities.HasFlag(BrokerCapabilities.ModifyOrders) ? OrderValidationCodes.OVC_018
            : !isOwn ? OrderValidationCodes.OVC_014
            : order.Type is OrderType.Limit or OrderType.Stop or OrderType.StopLimit
                ? IsDone(order.StatusKind) || order.StatusKind == OrderStatusKind.PendingCancel ? OrderValidationCodes.OVC_016 : null
                : OrderValidationCodes.OVC_040;

    /// <summary>
    /// False when the type is null, the type carries no limit price, or the current limit price is
    /// null, zero or negative.
    /// </summary>
    public static bool CanChangeLimitPrice(this OpenOrderDto order) =>
        order.Type is { } type && HasLimitPrice(type) && order.LimitPrice is > 0;

    public static bool CanChangeStopPrice(this OpenOrderDto order) =>
        order.Type is { } type && IsStopType(type) && order.StopPrice is > 0;

    /// <summary>the fields that differ from the open order — only these are sent on modify</summary>
    public static OrderChangeDto GetOrderChange(this ModifyOrderRequest request)
    {
        // Order may be null; then any supplied quantity counts as changed, and IsSamePrice returns
        // false, so any supplied price counts as changed too.
        var order = request.Order;
        // Example: open quantity 10, limit 150.25; request quantity 10, limit 155 gives Quantity
        // null and LimitPrice 155, so only the limit goes out.
        return new OrderChangeDto
        {
            Quantity = request.Quantity is { } quantity && quantity != order?.Quantity ? quantity : null,
            LimitPrice = request.LimitPrice is { } limitPrice && !IsSamePrice(limitPrice, order?.LimitPrice) ? limitPrice : null,
            StopPrice = request.StopPrice is { } stopPrice && !IsSamePrice(stopPrice, order?.StopPrice) ? stopPrice : null
        };
    }

    /// <summary>
    /// True means the request matches the open order, so there is nothing to send.
    /// </summary>
    public static bool IsEmpty(this OrderChangeDto change) => change.Quantity is null && change.LimitPrice is null && change.StopPrice is null;

    /// <summary>
    /// The decimal is converted to double and compared exactly; a null current price never matches,
    /// so the new price is kept.
    /// </summary>
    private static bool IsSamePrice(decimal price, double? current) => current is { } value && (double)price == value;

    /// <summary>"BUY 10 AAPL Limit (5 filled), quantity 10 → 5, limit 150.25 → 155.00, DAY, account DU12345 (order 10001)"</summary>
    public static string DescribeChange(OpenOrderDto order, OrderChangeDto change)
    {
        // The head segment is always present: action, total size, an optional filled suffix,
        // symbol and order type.
        var lines = new List<string> { $"{order.Action} {FormatSize(order.Quantity)}{FormatFilled(order)} {order.Symbol} {order.OrderType}" };
        // The quantity, stop and limit segments are added only when that field changed, in that
        // order, with "?" for an unknown old price.
        if (change.Quantity is { } quantity) lines.Add($"quantity {FormatSize(order.Quantity)} → {FormatSize(quantity)}");
        if (change.StopPrice is { } stopPrice) lines.Add($"stop {FormatOld(order.StopPrice)} → {FormatPrice((double)stopPrice)}");
        if (change.LimitPrice is { } limitPrice) lines.Add($"limit {FormatOld(order.LimitPrice)} → {FormatPrice((double)limitPrice)}");
        // Added as-is; if it is empty, the filter below drops it.
        lines.Add(order.TimeInForce);
        lines.Add($"account {order.Account} (order {order.OrderId})");
        // Dropping empty segments prevents a doubled ", ," when a field such as TimeInForce is
        // blank.
        return string.Join(", ", lines.Where(x => x.Length > 0));
    }

    /// <summary>
    /// Thousands separator, up to eight decimals, no trailing zeros: 1234.5 gives "1,234.5" and 10
    /// gives "10".
    /// </summary>
    private static string FormatSize(decimal quantity) => quantity.ToString("#,0.########", CultureInfo.InvariantCulture);
    /// <summary>
    /// Nothing filled yields an empty string, so the head reads "BUY 10 AAPL Limit".
    /// </summary>
    private static string FormatFilled(OpenOrderDto order) => order.Filled > 0 ? $" ({FormatSize(order.Filled)} filled)" : string.Empty;
    private static string FormatOld(double? price) => price is { } value ? FormatPrice(value) : "?";

    /// <summary>null when the broker can take the order as typed</summary>
    public static OrderValidationCodes? GetCapabilityBlock(PlaceOrderRequest request, BrokerCapabilities capabilities) =>
        IsStopType(request.OrderType) && !capabilities.HasFlag(BrokerCapabilities.StopOrders) ? OrderValidationCodes.OVC_020
            : (request.StopLoss is not null || request.TakeProfit is not null || request.TrailingStopLoss)
                && !capabilities.HasFlag(BrokerCapabilities.StopLossTakeProfit) ? OrderValidationCodes.OVC_021
            : request.CashAmount is not null && !capabilities.HasFlag(BrokerCapabilities.CashQuantity) ? OrderValidationCodes.OVC_026
            : null;

    /// <summary>a broker with hedged positions needs the position id to close a specific position</summary>
    public static OrderValidationCodes? GetCloseBlock(PositionDto position, BrokerCapabilities capabilities) =>
        capabilities.HasFlag(BrokerCapabilities.HedgedPositions) && string.IsNullOrEmpty(position.PositionId)
            ? OrderValidationCodes.OVC_032
            : null;

    /// <summary>
    /// Stop and StopLimit carry a stop price; Limit and StopLimit carry a limit price, so StopLimit
    /// is both.
    /// </summary>
    public static bool IsStopType(this OrderType type) => type is OrderType.Stop or OrderType.StopLimit;

    /// <summary>limit-type orders</summary>
    public static bool HasLimitPrice(this OrderType type) => type is OrderType.Limit or OrderType.StopLimit;

    /// <summary>
    /// StopLimit returns its limit price, not its stop price; Market and other types return null.
    /// </summary>
    public static decimal? GetEntryPrice(this PlaceOrderRequest request) =>
        HasLimitPrice(request.OrderType) ? request.LimitPrice
        : request.OrderType == OrderType.Stop ? request.StopPrice
        : null;

    /// <summary>false when the stop would fire the instant the order filled — reject instead of waiting for the broker</summary>
    public static bool IsProtectionOnRightSide(this OrderAction action, decimal price, decimal? stopLoss, decimal? takeProfit) =>
        action == OrderAction.Buy
            ? !(stopLoss >= price) && !(takeProfit <= price)
            : !(stopLoss <= price) && !(takeProfit >= price);

    /// <summary>"BUY 10 AAPL (3 filled), limit 150.00 → 155.25, DAY, account DU12345 (order 10001)"</summary>
    public static string DescribeModification(OpenOrderDto order, double newLimitPrice)
    {
        // Uses the same number pattern as FormatSize, written inline.
        var filled = order.Filled > 0 ? $" ({order.Filled.ToString("#,0.########", CultureInfo.InvariantCulture)} filled)" : string.Empty;
        // A missing old limit prints as "?", the same as FormatOld.
        var oldLimit = order.LimitPrice is { } oldPrice ? FormatPrice(oldPrice) : "?";
        return $"{order.Action} {order.Quantity.ToString("#,0.########", CultureInfo.InvariantCulture)}{filled} {order.Symbol}, limit {oldLimit} → {FormatPrice(newLimitPrice)}, {order.TimeInForce}, account {order.Account} (order {order.OrderId})";
    }

    /// <summary>
    /// At least two decimals and at most eight: 155 gives "155.00" and 0.12345 gives "0.12345".
    /// </summary>
    public static string FormatPrice(double price) => price.ToString("#,0.00######", CultureInfo.InvariantCulture);

    /// <summary>
    /// Passing DayOrders always takes the first branch of the overload below, so the result depends
    /// only on security type and order type.
    /// </summary>
    public static IReadOnlyList<TimeInForce> GetTimeInForces(string? securityType, OrderType type) =>
        GetTimeInForces(securityType, type, BrokerCapabilities.DayOrders);

    public static IReadOnlyList<TimeInForce> GetTimeInForces(string? securityType, OrderType type, BrokerCapabilities capabilities)
    {
        // With DayOrders set, the GoodTillDate and FillOrKill flags are ignored.
        if (capabilities.HasFlag(BrokerCapabilities.DayOrders))
        {
            // The exact string "CRYPTO" is compared case-sensitively. Non-crypto gets Day, Gtc and
            // Ioc for every order type; crypto non-market gets Gtc and Ioc; crypto market gets
            // only Ioc.
            return securityType != "CRYPTO" ? [TimeInForce.Day, TimeInForce.Gtc, TimeInForce.Ioc]
                : type != OrderType.Market ? [TimeInForce.Gtc, TimeInForce.Ioc]
                : [TimeInForce.Ioc];
        }

        // Without DayOrders, GTD and FOK are offered only when their capability flags are set.
        var gtd = capabilities.HasFlag(BrokerCapabilities.GoodTillDate);
        var fok = capabilities.HasFlag(BrokerCapabilities.FillOrKill);
        var result = new List<TimeInForce>();
        // Market orders never get Gtc: they get Ioc, plus Fok when supported.
        if (type == OrderType.Market)
        {
            result.Add(TimeInForce.Ioc);
            if (fok) result.Add(TimeInForce.Fok);
        }
        else
        {
            // Non-market orders start with Gtc, so Stop and StopLimit get at most Gtc and Gtd.
            // Example: Limit with both flags gives Gtc, Gtd, Ioc, Fok; Stop with neither flag
            // gives only Gtc.
            result.Add(TimeInForce.Gtc);
            if (gtd) result.Add(TimeInForce.Gtd);
            if (type == OrderType.Limit)
            {
                result.Add(TimeInForce.Ioc);
                if (fok) result.Add(TimeInForce.Fok);
            }
        }
        // Every path returns at least one entry, so callers may read element 0.
        return result;
    }

    /// <summary>null when the order can take its time in force, else the rejection message</summary>
    public static string? GetTimeInForceBlock(PlaceOrderRequest request, BrokerCapabilities capabilities)
    {
        // A missing contract or security type becomes an empty string, which the list logic treats
        // as non-crypto.
        var securityType = request.Contract?.SecurityType ?? string.Empty;
        var allowed = GetTimeInForces(securityType, request.OrderType, capabilities);
        // The message gets the security type plus the lower-cased order type, and the allowed
        // values in upper case. Example: a crypto market order with DayOrders gives "CRYPTO
        // market" and "IOC".
        return !allowed.Contains(request.TimeInForce)
            ? OrderValidationCodes.OVC_008.GetValidationMessage(
                securityType + " " + request.OrderType.ToString().ToLowerInvariant(),
                string.Join(", ", allowed.Select(x => x.ToString().ToUpperInvariant())))
            : null;
    }

    /// <summary>"2026-07-31 16:00" (the caller's timezone) or a bare date — null when unparseable</summary>
    public static DateTimeOffset? ParseExpiry(string? text, TimeZoneInfo zone)
    {
        // Null or blank text fails the parse. The pattern with single-digit H also accepts hours
        // such as "9:30". A bare date parses to midnight.
        if (!DateTime.TryParseExact(text?.Trim(), ["yyyy-MM-dd HH:mm", "yyyy-MM-dd H:mm", "yyyy-MM-dd"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var local))
        {
            return null;
        }

        // Unspecified kind makes GetUtcOffset treat the value as wall-clock time in zone, so the
        // offset fits that date's daylight-saving rule.
        var unspecified = DateTime.SpecifyKind(local, DateTimeKind.Unspecified);
        return new DateTimeOffset(unspecified, zone.GetUtcOffset(unspecified));
    }

    /// <summary>
    /// Shows the instant as wall-clock time in zone, using the same minute-precision pattern that
    /// ParseExpiry accepts.
    /// </summary>
    public static string FormatExpiry(DateTimeOffset expiresAt, TimeZoneInfo zone) =>
        TimeZoneInfo.ConvertTime(expiresAt, zone).ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);

    /// <summary>DAY | GTC | IOC | GTD 2026-07-31 16:00 UTC — GTD carries "UTC" so an agent at another zone reads it straight</summary>
    public static string DescribeTimeInForce(TimeInForce timeInForce, DateTimeOffset? expiresAt = null) =>
        timeInForce == TimeInForce.Gtd && expiresAt is { } expiry
            ? $"GTD {expiry.UtcDateTime.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture)} UTC"
            : timeInForce.ToString().ToUpperInvariant();

    /// <summary>the instrument: display name plus listing exchange when known</summary>
    public static string DescribeInstrument(ContractDto contract)
    {
        var name = ContractHelpers.GetDisplayName(contract);
        var exchange = ContractHelpers.GetListingExchange(contract);
        // A null, empty or whitespace exchange leaves just the display name.
        return string.IsNullOrWhiteSpace(exchange) ? name : $"{name} ({exchange})";
    }

    /// <summary>offsetting order for a position — null when it is flat</summary>
    public static OrderDraftDto? GetClosingDraft(PositionDto position)
    {
        // A flat position has nothing to offset.
        if (position.Quantity == 0)
        {
            return null;
        }

        var quantity = Math.Abs(position.Quantity);
        // Positive quantity is long and is closed with a sell; negative is short and is closed
        // with a buy. Example: -5 gives a buy of 5 and the word "short".
        var side = position.Quantity > 0 ? "long" : "short";
        // The note uses FormatInput, so the size has no thousands separator.
        return new OrderDraftDto
        {
            Contract = position.Contract,
            Account = position.Account,
            Action = position.Quantity > 0 ? OrderAction.Sell : OrderAction.Buy,
            Quantity = quantity,
            ClosePosition = position,
            Note = $"Closes the {side} position of {FormatInput(quantity)} in {position.Account}. Review, then send."
        };
    }

    /// <summary>the market order behind <see cref="GetClosingDraft" />; null when flat</summary>
    public static OrderDto? GetClosingOrder(this PositionDto position, decimal? quantity = null) =>
        position.Quantity != 0
            ? new OrderDto
            {
                Account = position.Account,
                Action = position.Quantity > 0 ? OrderAction.Sell : OrderAction.Buy,
                OrderType = OrderType.Market,
                Quantity = quantity ?? Math.Abs(position.Quantity),
                TimeInForce = GetTimeInForces(position.Contract.SecurityType, OrderType.Market)[0] // DAY (equities) / IOC
            }
            : null;

    /// <summary>"Close long 10 AAPL (NASDAQ) (position 123) at market, account DU12345"</summary>
    public static string DescribeClose(PositionDto position, decimal? quantity = null)
    {
        var instrument = DescribeInstrument(position.Contract);
        var full = Math.Abs(position.Quantity);
        // A partial equal to the full size prints as just the full size. Example: quantity 4 on a
        // position of -10 gives "4 of 10"; the sign of the position is not used here.
        var closing = quantity is { } partial && partial != full ? $"{FormatNumber(partial)} of {FormatNumber(full)}" : FormatNumber(full);
        // The position id appears only when present; GetCloseBlock requires it for hedged-position
        // brokers.
        var positionId = string.IsNullOrEmpty(position.PositionId) ? string.Empty : $" (position {position.PositionId})";
        return $"Close {(position.Quantity > 0 ? "long" : "short")} {closing} {instrument}{positionId} at market, account {position.Account}";
    }

    /// <summary>
    /// Prices that do not fit the order type are dropped, a missing quantity becomes 0 (as for
    /// cash-amount orders), trailing applies only with a stop-loss, and the expiry is kept only for
    /// Gtd.
    /// </summary>
    public static OrderDto ToOrder(this PlaceOrderRequest request) => new()
    {
        Account = request.Account,
        Action = request.Action,
        OrderType = request.OrderType,
        Quantity = request.Quantity ?? 0,
        CashQuantity = request.CashAmount,
        LimitPrice = HasLimitPrice(request.OrderType) ? request.LimitPrice : null,
        StopPrice = IsStopType(request.OrderType) ? request.StopPrice : null,
        StopLoss = request.StopLoss,
        TakeProfit = request.TakeProfit,
        TrailingStopLoss = request.TrailingStopLoss && request.StopLoss is not null,
        TimeInForce = request.TimeInForce,
        ExpiresAt = request.TimeInForce == TimeInForce.Gtd ? request.ExpiresAt : null,
        OutsideRegularHours = request.OutsideRegularHours
    };

    public static string Describe(this PlaceOrderRequest request)
    {
        var instrument = request.Contract is { } contract ? DescribeInstrument(contract) : "?";
        // A cash amount takes precedence over quantity and reads as "$500.00 of"; FormatMoney
        // without a currency always uses the dollar form.
        var size = request.CashAmount is { } cashAmount ? $"{FormatMoney(cashAmount)} of" : (request.Quantity ?? 0).ToString("#,0.########", CultureInfo.InvariantCulture);
        // Any order missing its required price falls back to "at market", for example a Limit with
        // a null LimitPrice.
        var price = request.OrderType switch
        {
            OrderType.Limit when request.LimitPrice is { } limit => $"limit {FormatNumber(limit)}",
            OrderType.Stop when request.StopPrice is { } stop => $"stop {FormatNumber(stop)}",
            OrderType.StopLimit when request.StopPrice is { } stop && request.LimitPrice is { } limit => $"stop {FormatNumber(stop)} limit {FormatNumber(limit)}",
            _ => "at market"
        };

        var protection = string.Empty;
        // The trailing flag only changes the label, and only when a stop-loss is present.
        if (request.StopLoss is { } stopLoss) protection += $", {(request.TrailingStopLoss ? "trailing stop-loss" : "stop-loss")} {FormatNumber(stopLoss)}";
        if (request.TakeProfit is { } takeProfit) protection += $", take-profit {FormatNumber(takeProfit)}";

        // Gtd includes its UTC expiry when one is given; other values print as the upper-cased
        // enum name.
        return $"{request.Action} {size} {instrument} {price}{protection}, {DescribeTimeInForce(request.TimeInForce, request.ExpiresAt)}, account {request.Account}";
    }

    /// <summary>
    /// The same pattern as FormatSize, used for request prices and sizes, which are decimals.
    /// </summary>
    private static string FormatNumber(decimal value) => value.ToString("#,0.########", CultureInfo.InvariantCulture);

    /// <summary>the ask is what a buy pays, the bid what a sell receives; last the fallback</summary>
    public static double? GetReferencePrice(OrderAction action, double? bid, double? ask, double? last) =>
        (action == OrderAction.Buy ? ask : bid) is > 0 and var reference ? reference
            : last > 0 ? last
            : null;

    /// <summary>units and class value multiplier — futures price a whole contract that moves several units per point; null when the value multiplier is absent</summary>
    public static decimal? GetNotional(decimal units, double price, ContractDto? contract) =>
        ContractHelpers.GetValueMultiplier(contract) is { } multiplier ? units * (decimal)price * multiplier : null;

    /// <summary>"≈ 2 units" | "≈ 10.00 EUR" — null when no price, or the value multiplier is missing (a guess must not look authoritative)</summary>
    public static string? Estimate(decimal? quantity, decimal? cashAmount, double? price, ContractDto? contract = null)
    {
        // Returns null when the price is missing, zero or negative, or the contract has no value
        // multiplier.
        if (price is not > 0 || ContractHelpers.GetValueMultiplier(contract) is not { } multiplier)
        {
            return null;
        }

        // A positive cash amount takes precedence over quantity.
        if (cashAmount is > 0)
        {
            // Units are cash divided by price times multiplier. Example: cash 1000, price 50,
            // multiplier 1 gives "≈ 20 units".
            return $"≈ {(cashAmount.Value / ((decimal)price.Value * multiplier)).ToString("#,0.########", CultureInfo.InvariantCulture)} units";
        }

        // Notional is quantity times price times multiplier, shown in the contract's currency; a
        // zero or missing quantity gives null.
        return quantity is > 0 && GetNotional(quantity.Value, price.Value, contract) is { } notional
            ? $"≈ {FormatMoney(notional, contract?.Currency)}"
            : null;
    }

    /// <summary>the instrument's currency — never a $ for a EUR symbol</summary>
    public static string FormatMoney(decimal amount, string? currency) =>
        string.IsNullOrWhiteSpace(currency) || string.Equals(currency.Trim(), "USD", StringComparison.OrdinalIgnoreCase)
            ? FormatMoney(amount)
            : $"{amount.ToString("#,0.00", CultureInfo.InvariantCulture)} {currency.Trim().ToUpperInvariant()}";

    /// <summary>
    /// Dollar sign with two decimals: 1234.5 gives "$1,234.50".
    /// </summary>
    public static string FormatMoney(decimal amount) => amount.ToString("$#,0.00", CultureInfo.InvariantCulture);

    /// <summary>an editable field shows the exact value — no thousands separator (it would not parse back)</summary>
    public static string FormatInput(this decimal value) => value.ToString("0.########", CultureInfo.InvariantCulture);

    /// <summary>
    /// Every comma is removed before parsing, so "1,234.5" gives 1234.5. Null or unparseable text
    /// gives null.
    /// </summary>
    public static decimal? ParseNumber(this string? text) =>
        decimal.TryParse(text?.Trim().Replace(",", string.Empty), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) ? value : null;

    /// <summary>a status that carries filled size the reader has not yet reported</summary>
    public static bool IsNewFill(OrderStatusDto status, decimal previousFilled, bool filledSeen) =>
        status.Filled > previousFilled || (status.Kind == OrderStatusKind.Filled && previousFilled == 0 && !filledSeen);

    /// <summary>status flow with fill notification: fires once per fill (cumulative growth; a Filled with no filled-size field still counts)</summary>
    public static async IAsyncEnumerable<OrderStatusDto> OnFillsAsync(
        this IAsyncEnumerable<OrderStatusDto> statuses,
        Action<OrderStatusDto> onFill,
        ILogger? logger = null,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // The highest cumulative filled size seen so far in this stream.
        var previousFilled = decimal.Zero;
        var filledSeen = false;
        await foreach (var status in statuses.WithCancellation(cancellationToken).ConfigureAwait(false))
        {
            // Trace: Filled values 0, 3, 3, 10 call onFill at 3 and at 10 only. A first Filled
            // status reporting 0 filled still fires once.
            if (IsNewFill(status, previousFilled, filledSeen))
            {
                try
                {
                    // A throwing callback is logged at Warning and swallowed, so the stream
                    // continues. With no logger, the exception is dropped.
                    onFill(status);
                }
                catch (Exception ex)
                {
                    logger?.LogCaught(ex, LogLevel.Warning);
                }
            }

            // Max keeps a later, smaller filled value from lowering the bar and firing again.
            previousFilled = Math.Max(previousFilled, status.Filled);
            // Latches once any Filled status passes, so repeated Filled statuses with 0 filled do
            // not fire again.
            filledSeen |= status.Kind == OrderStatusKind.Filled;
            // Every status is passed through, whether or not it fired the callback.
            yield return status;
        }
    }
}
