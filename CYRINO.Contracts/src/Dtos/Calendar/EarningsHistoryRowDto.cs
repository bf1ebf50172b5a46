namespace CYRINO.Contracts.Dtos.Calendar;

public class EarningsHistoryRowDto
{
    public EarningsReportDto Report { get; set; } = new();
    /// <summary>
    /// The first trading day that reflects the report, null when it has not come yet.
    /// </summary>
    public DateOnly? ReactionDate { get; set; }
    public double? PreReportClose { get; set; }
    public double? PriorDayChangePercent { get; set; }
    /// <summary>
    /// The reaction open compared with PreReportClose.
    /// </summary>
    public double? GapPercent { get; set; }
    public double? ReactionChangePercent { get; set; }
    // The week after the report: the first reaction day through the fifth.
    public double? WeekChangePercent { get; set; }
    public decimal? TrailingEps { get; set; }
    /// <summary>
    /// Price over TrailingEps, null when either is missing.
    /// </summary>
    public double? PriceEarnings { get; set; }
}
