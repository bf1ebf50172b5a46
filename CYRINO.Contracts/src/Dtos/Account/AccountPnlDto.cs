namespace CYRINO.Contracts.Dtos.Account;

// One account's live PnL slice, as ib_async streams it.
public class AccountPnlDto
{
    public string Account { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
    /// <summary>
    /// Each value is null until the stream has reported it, which is different from a zero PnL.
    /// </summary>
    public double? DailyPnl { get; set; }
    public double? UnrealizedPnl { get; set; }
    public double? RealizedPnl { get; set; }
}
