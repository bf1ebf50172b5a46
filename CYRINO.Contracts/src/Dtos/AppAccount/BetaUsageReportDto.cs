namespace CYRINO.Contracts.Dtos.AppAccount;

// The use counts one license reports for its calculation window.
public class BetaUsageReportDto
{
    public string LicenseKeyId { get; set; } = string.Empty;
    /// <summary>
    /// PeriodStart and PeriodEnd bound the window whose counts are reported.
    /// </summary>
    public DateTime PeriodStart { get; set; }
    public DateTime PeriodEnd { get; set; }
    public int Positions { get; set; }
    /// <summary>
    /// A subset of the positions, counted separately for futures and options.
    /// </summary>
    public int FuturesOrOptionsPositions { get; set; }
}
