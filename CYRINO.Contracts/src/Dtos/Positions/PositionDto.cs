/*
 * One position in an account: its quantity, average cost and optional stop-loss and take-profit
 * levels, with its full contract attached.
 */
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.Positions;

public class PositionDto
{
    public string Account { get; set; } = string.Empty;
    public string? PositionId { get; set; }
    public int ContractId { get; set; }
    public string Symbol { get; set; } = string.Empty;
    public string? SecurityType { get; set; }
    public string? Currency { get; set; }
    public string? Exchange { get; set; }
    public decimal Quantity { get; set; }
    public double AverageCost { get; set; }
    public double? StopLoss { get; set; }
    public double? TakeProfit { get; set; }
    /// <summary>
    /// Starts as an empty ContractDto rather than null.
    /// </summary>
    public ContractDto Contract { get; set; } = new();
}
