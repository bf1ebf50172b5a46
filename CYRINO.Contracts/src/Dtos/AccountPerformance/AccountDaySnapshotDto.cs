/*
 * Holds one dated account snapshot as settable properties. The figures are nullable, so a missing
 * value stays distinct from zero, and Source records which way the day was obtained.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.AccountPerformance;

// One day's account snapshot: measured Pnl or derived from the net-liquidation change.
public class AccountDaySnapshotDto
{
    public DateOnly Date { get; set; }
    public decimal? NetLiquidation { get; set; }
    public double? DailyPnl { get; set; }
    public double? RealizedPnl { get; set; }
    public double? UnrealizedPnl { get; set; }
    public double? CashFlow { get; set; }
    public AccountDaySource Source { get; set; }
    public DateTimeOffset FirstUpdate { get; set; }
    public DateTimeOffset LastUpdate { get; set; }
    public string Currency { get; set; } = string.Empty;
}
