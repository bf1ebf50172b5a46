/*
 * Immutable records for a trade execution and its commission report. Commission starts null and
 * can be attached later, for example with a `with` expression.
 */
namespace IBKR.Net;

public sealed record Execution(
    string ExecId,
    int OrderId,
    int ClientId,
    long PermId,
    Contract Contract,
    string Account,
    string Exchange,
    string Side,
    decimal Shares,
    double Price,
    decimal CumulativeQuantity,
    double AveragePrice,
    string OrderRef)
{
    /// <summary>
    /// This value is optional and is set apart from TimeText.
    /// </summary>
    public System.DateTimeOffset? Time { get; init; }

    public string TimeText { get; init; } = string.Empty;

    public CommissionReport? Commission { get; init; }
}

public sealed record CommissionReport(
    string ExecId,
    double Commission,
    string Currency,
    double? RealizedPnl);
