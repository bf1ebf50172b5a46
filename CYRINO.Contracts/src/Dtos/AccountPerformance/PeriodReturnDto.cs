namespace CYRINO.Contracts.Dtos.AccountPerformance;

// The net profit or loss over a calculation window.
public class PeriodReturnDto
{
    /// <summary>
    /// Null when the window holds no data to compute a return from.
    /// </summary>
    public double? Pnl { get; set; }
    public double? Percent { get; set; }
}
