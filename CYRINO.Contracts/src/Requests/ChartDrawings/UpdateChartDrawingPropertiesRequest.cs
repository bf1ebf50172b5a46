/*
 * Carries property changes for the drawing identified by Id: style, lock state, visibility and
 * Fibonacci levels.
 */
using CYRINO.Contracts.Dtos.ChartDrawings;

namespace CYRINO.Contracts.Requests.ChartDrawings;

public class UpdateChartDrawingPropertiesRequest
{
    public string Id { get; set; } = string.Empty;

    public ChartDrawingStyleDto Style { get; set; }

    /// <summary>
    /// Nullable, so a missing value can be told apart from an explicit false.
    /// </summary>
    public bool? IsLocked { get; set; }

    public bool? IsHidden { get; set; }

    public List<ChartDrawingFibLevelDto> FibLevels { get; set; }
}
