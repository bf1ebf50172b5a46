using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.ChartDrawings;

/// <summary>
/// Line styling for a <see cref="ChartDrawingDto"/>.
/// </summary>
public class ChartDrawingStyleDto
{
    /// <summary>
    /// Empty string leaves the color to the client.
    /// </summary>
    public string Color { get; set; } = string.Empty;
    public ChartDrawingLineStyle LineStyle { get; set; }
    public double LineWidth { get; set; }
}
