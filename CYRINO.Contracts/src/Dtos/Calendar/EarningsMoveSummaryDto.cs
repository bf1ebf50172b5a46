namespace CYRINO.Contracts.Dtos.Calendar;

// Aggregate immediate-reaction statistics for earnings rows with calculable moves.
public class EarningsMoveSummaryDto
{
    public int Count { get; set; }
    /// <summary>
    /// UpCount plus DownCount may be less than Count, since flat moves belong to neither.
    /// </summary>
    public int UpCount { get; set; }
    public int DownCount { get; set; }
    /// <summary>
    /// Averages the size of each move, so ups and downs do not cancel out the way they do in
    /// AverageMovePercent.
    /// </summary>
    public double? AverageAbsoluteMovePercent { get; set; }
    public double? AverageMovePercent { get; set; }
    public double? AverageWeekChangePercent { get; set; }
}
