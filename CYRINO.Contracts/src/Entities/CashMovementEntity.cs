/*
 * One dated cash movement with a string id, its kind, currency, two amounts (Amount and
 * AmountInCurrency) and a free-text description.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class CashMovementEntity {
  public string Id { get; set; } = string.Empty;
  public DateOnly Date { get; set; }
  public string Currency { get; set; } = string.Empty;
  public CashMovementKind Kind { get; set; }
  public double Amount { get; set; }
  public double AmountInCurrency { get; set; }
  public string Description { get; set; } = string.Empty;
}
