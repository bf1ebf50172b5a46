/*
 * Init-only order drawn as a price line on a chart, with three flags derived from other fields
 * instead of stored.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartOrderLineDto
{
    public string Id { get; init; } = string.Empty;
    public long OrderId { get; init; }
    public long PermId { get; init; }
    public string Action { get; init; } = string.Empty;
    public bool IsBuy { get; init; }
    public string OrderType { get; init; } = string.Empty;
    public decimal Quantity { get; init; }
    public double Price { get; init; }
    public bool IsStopPrice { get; init; }
    public string? MoveBlockedReason { get; init; }
    /// <summary>
    /// Moving is allowed only when no blocked reason is set, so even an empty string still blocks
    /// the move.
    /// </summary>
    public bool CanMove => MoveBlockedReason is null;
    public double? PendingFromPrice { get; init; }
    /// <summary>
    /// Any from-price makes the line pending, including 0.
    /// </summary>
    public bool IsPending => PendingFromPrice is not null;
    public bool IsStopLoss { get; init; }
    public string PositionKey { get; init; } = string.Empty;
    /// <summary>
    /// Any non-empty position key marks protection, and the empty default means none.
    /// </summary>
    public bool IsProtection => PositionKey.Length > 0;
    public string PositionId { get; init; } = string.Empty;
}
