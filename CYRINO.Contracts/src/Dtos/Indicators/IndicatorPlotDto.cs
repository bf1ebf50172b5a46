/*
 * Describes one indicator plot: its kind, two value arrays, a main and optional second color,
 * per-bar colors, line style and width, a level, and marker shape and position.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Indicators;

public class IndicatorPlotDto
{
    public string Name { get; set; } = string.Empty;
    public IndicatorPlotKind Kind { get; set; }
    public double[] Values { get; set; } = Array.Empty<double>();
    public uint Color { get; set; }
    public uint? Color2 { get; set; }
    public uint[] BarColors { get; set; } = Array.Empty<uint>();
    public IndicatorLineStyle LineStyle { get; set; }
    /// <summary>
    /// Defaults to 1.5 when not set.
    /// </summary>
    public double Width { get; set; } = 1.5;
    public double[] Values2 { get; set; } = Array.Empty<double>();
    public double Level { get; set; }
    public IndicatorMarkerShape Shape { get; set; }
    public IndicatorMarkerPosition Position { get; set; }
}
