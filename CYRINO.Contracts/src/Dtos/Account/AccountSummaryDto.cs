/*
 * Holds one account's summary figures as settable properties. Each money figure is nullable, so a
 * value that was not reported stays null instead of reading as zero.
 */
namespace CYRINO.Contracts.Dtos.Account;

// One account's live summary slice, as ib_async streams it.
public class AccountSummaryDto
{
    /// <summary>
    /// Account and Currency start as empty strings.
    /// </summary>
    public string Account { get; set; } = string.Empty;
    public decimal? NetLiquidation { get; set; }
    public decimal? TotalCashValue { get; set; }
    public decimal? BuyingPower { get; set; }
    public decimal? AvailableFunds { get; set; }
    public decimal? ExcessLiquidity { get; set; }
    public decimal? InitMarginReq { get; set; }
    public decimal? MaintMarginReq { get; set; }
    public decimal? GrossPositionValue { get; set; }
    public DateTimeOffset UpdatedAt { get; set; }
    public string Currency { get; set; } = string.Empty;
}
