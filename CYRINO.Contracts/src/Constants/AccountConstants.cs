namespace CYRINO.Contracts.Constants;

/// <summary>
/// IB account polling intervals, lookbacks and summary tags. Tag spelling and case must match IB's
/// tag names exactly.
/// </summary>
public static class AccountConstants
{
    public static readonly TimeSpan OrdersRefreshInterval = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan ExecutionsRefreshInterval = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan BrokerHistoryLookback = TimeSpan.FromDays(7);
    public static readonly TimeSpan SummaryBatchWindow = TimeSpan.FromMilliseconds(250);

    /// <summary>The IB account summary tags the account widget and helpers read.</summary>
    public static readonly IReadOnlyList<string> SummaryTags =
    [
        "NetLiquidation", "TotalCashValue", "BuyingPower", "AvailableFunds", "ExcessLiquidity",
        "InitMarginReq", "MaintMarginReq", "GrossPositionValue"
    ];
}
