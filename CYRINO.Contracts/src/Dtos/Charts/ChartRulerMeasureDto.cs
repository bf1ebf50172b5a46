/*
 * Init-only measurement between two chart points.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class ChartRulerMeasureDto
{
    public double Change { get; init; }
    public double? Percent { get; init; }
    public int Bars { get; init; }
    public TimeSpan Elapsed { get; init; }
    /// <summary>
    /// The test is Change &gt;= 0, so a zero change counts as up.
    /// </summary>
    public bool IsUp => Change >= 0;
}
