using System.Diagnostics.CodeAnalysis;

using CYRINO.Contracts.Dtos.Brokers;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ctrader;

/// <summary>Broker constants the client can answer without talking to cTrader.</summary>
public static class CtraderBroker
{
    /// <summary>Counts by cTrader's second-based window: 45 msg/s.</summary>
    public static BrokerLimitsDto Limits { get; } = new()
    {
        MaxQuoteLines = 100,
        MaxTickByTick = 0,
        MaxConcurrentSnapshots = 0,
        MaxDepthSubscriptions = 5,
        MaxMessagesPerSecond = 45,
    };

    /// <summary>Everything a hedged account offers.</summary>
    public const BrokerCapabilities Capabilities =
        BrokerCapabilities.MarketData | BrokerCapabilities.LiveBars | BrokerCapabilities.MarketDepth |
        BrokerCapabilities.Orders | BrokerCapabilities.HedgedPositions | BrokerCapabilities.Charts |
        BrokerCapabilities.Account | BrokerCapabilities.GuaranteedStops |
        BrokerCapabilities.HedgedPositionProtection | BrokerCapabilities.PartialClose |
        BrokerCapabilities.Positions | BrokerCapabilities.PositionId | BrokerCapabilities.StopLossTakeProfit |
        BrokerCapabilities.ModifyOrders | BrokerCapabilities.StopOrders | BrokerCapabilities.GoodTillDate |
        BrokerCapabilities.FillOrKill | BrokerCapabilities.ContractDetails | BrokerCapabilities.Lots |
        BrokerCapabilities.AccountHistory | BrokerCapabilities.ExecutionsHistory | BrokerCapabilities.UnifiedAccount |
        BrokerCapabilities.CanSellShortOpen;

    /// <summary>
    /// Netting accounts aggregate positions by symbol, so they can't hedge; everything else is the same.
    /// </summary>
    public static BrokerCapabilities GetCapabilities(bool isNetting) =>
        isNetting ? Capabilities & ~(BrokerCapabilities.HedgedPositions | BrokerCapabilities.CanSellShortOpen) : Capabilities;
}
