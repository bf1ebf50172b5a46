/*
 * Supplies the rules for placing a market order straight from a chart: the starting size, whether
 * the order is blocked, and the request to send. GetBlockReason gates the action, and BuildRequest
 * turns the size the user typed into order units. Both can work from the same contract details and
 * broker capabilities.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Orders;

namespace CYRINO.Contracts.Helpers;

public static class ChartQuickTradeHelpers
{
    /// <summary>
    /// A positive ticket default always wins; a null or zero default falls through. For lot-sized
    /// instruments with a positive minimum volume, that minimum is converted to lots. Otherwise the
    /// size is 1.
    /// </summary>
    public static decimal GetDefaultQuantity(decimal? ticketDefault, ContractDetailsDto? details)
    {
        if (ticketDefault is > 0) return ticketDefault.Value;
        if (QuantityHelpers.UsesLots(details) && details!.MinVolume is > 0)
            return QuantityHelpers.ToLots(details.MinVolume!.Value, details.LotSize!.Value);
        return 1;
    }

    /// <summary>
    /// Runs the checks in a fixed order and returns the first failing reason, so connection and
    /// instrument problems show before size or quote problems. Null means the order may be sent.
    /// </summary>
    public static string? GetBlockReason(bool isConnected,
                                         ContractDto? contract,
                                         string? account,
                                         BrokerCapabilities capabilities,
                                         bool isPlacing,
                                         bool sizingUnknown,
                                         decimal? quantity,
                                         double? price,
                                         string? quoteError = null)
    {
        if (!isConnected) return "Not connected";
        if (!ChartOrderHelpers.CanOrderFromChart(contract, OrderType.Market, capabilities))
            return "This instrument can't be traded from the chart";
        if (string.IsNullOrWhiteSpace(account)) return "No account selected";
        if (isPlacing) return "Sending the last order…";
        if (sizingUnknown) return "The instrument's lot size isn't known yet";
        if (quantity is null or <= 0) return "Enter a size";
        // The price must be positive and finite to count as a usable quote.
        if (price is > 0 and not double.NaN and not double.PositiveInfinity and not double.NegativeInfinity)
            return null;
        // A supplied quote error is appended so the user sees why no price is available.
        return quoteError is null ? "No quote" : $"No quote: {quoteError}";
    }

    public static PlaceOrderRequest BuildRequest(ContractDto contract,
                                                 string account,
                                                 OrderAction action,
                                                 decimal typed,
                                                 ContractDetailsDto? details,
                                                 BrokerCapabilities capabilities,
                                                 TimeInForce? preferredTimeInForce)
    {
        // Only market orders are built, so the allowed time-in-force values are looked up for
        // market orders on this security type.
        IReadOnlyList<TimeInForce> supported = OrderHelpers.GetTimeInForces(contract.SecurityType, OrderType.Market, capabilities);
        return new PlaceOrderRequest
        {
            Contract = contract,
            Account = account,
            Action = action,
            OrderType = OrderType.Market,
            Quantity = QuantityHelpers.ToOrderUnits(typed, details),
            TimeInForce = preferredTimeInForce is { } preferred && supported.Contains(preferred) ? preferred : supported.Count > 0 ? supported[0] : TimeInForce.Day,
            MinVolume = details?.MinVolume,
            VolumeStep = details?.VolumeStep,
            MaxVolume = details?.MaxVolume,
        };
    }
}
