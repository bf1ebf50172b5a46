/*
 * A drawing's style: a color string, a line style and a line width, with the color starting empty.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class ChartDrawingStyleEntity
{
    public string Color { get; set; } = string.Empty;
    public ChartDrawingLineStyle LineStyle { get; set; }
    public double LineWidth { get; set; }
}
