/*
 * Immutable order description set through init-only properties, where unset strings default to
 * empty and unset prices to null.
 */
namespace IBKR.Net;

public sealed record Order
{
    public string Action { get; init; } = string.Empty;
    public decimal Quantity { get; init; }
    public string OrderType { get; init; } = string.Empty;
    public double? LimitPrice { get; init; }
    public double? AuxPrice { get; init; }
    /// <summary>
    /// Falls back to "DAY" when an initializer omits it.
    /// </summary>
    public string TimeInForce { get; init; } = "DAY";
    public string Account { get; init; } = string.Empty;
    public bool OutsideRegularHours { get; init; }
    public double? CashQuantity { get; init; }
}
