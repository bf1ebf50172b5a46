/*
 * Stored counterpart of PropDealDto, with identical fields and types; NetAmount stays a decimal in
 * both.
 */
namespace CYRINO.Contracts.Entities;

public class PropDealEntity
{
    public string Id { get; set; } = string.Empty;
    public DateTimeOffset Time { get; set; }
    public string Symbol { get; set; } = string.Empty;
    public string PositionId { get; set; } = string.Empty;
    public decimal NetAmount { get; set; }
    public bool IsOpening { get; set; }
}
