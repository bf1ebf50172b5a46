/*
 * Holds one day's account figures in one currency, with nullable values for figures not reported,
 * the data source, and the first and last update times.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class AccountDaySnapshotEntity {
  public DateOnly Date { get; set; }
  public string Currency { get; set; } = string.Empty;
  public decimal? NetLiquidation { get; set; }
  public double? DailyPnl { get; set; }
  public double? RealizedPnl { get; set; }
  public double? UnrealizedPnl { get; set; }
  public double? CashFlow { get; set; }
  public AccountDaySource Source { get; set; }
  public DateTimeOffset FirstUpdate { get; set; }
  public DateTimeOffset LastUpdate { get; set; }
}
