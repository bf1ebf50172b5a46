/*
 * Holds one price alert on a contract: the price and condition, an optional note, the creation
 * time, and nullable trigger time and trigger price.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class PriceAlertEntity
{
    public string Id { get; set; } = string.Empty;
    public ContractEntity Contract { get; set; } = new();
    public double Price { get; set; }
    public PriceAlertCondition Condition { get; set; }
    public string? Note { get; set; }
    public DateTimeOffset CreatedAt { get; set; }
    public DateTimeOffset? TriggeredAt { get; set; }
    public double? TriggerPrice { get; set; }
}
