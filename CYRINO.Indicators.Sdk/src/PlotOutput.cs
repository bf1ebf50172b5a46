/*
 * One plotted series: a name, a kind, a main color and a value array, with optional init-only
 * settings for a second series, per-bar colors, styling and markers.
 */
namespace CYRINO.Indicators.Sdk;

public sealed record PlotOutput(
    string Name,
    PlotKind Kind,
    Color Color,
    double[] Values)
{
    public Color? Color2 { get; init; }

    public double[]? Values2 { get; init; }

    public Color[]? BarColors { get; init; }

    /// <summary>
    /// Defaults to 1.5, the same width Script.Plot uses when none is passed.
    /// </summary>
    public double Width { get; init; } = 1.5;

    public LineStyle LineStyle { get; init; }

    public double Level { get; init; }

    public MarkerShape Shape { get; init; }

    public MarkerPosition Position { get; init; }
}
