using Avalonia;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// A vertical pane of the chart widget's plot area: the pixel rect a metric's graph is drawn
/// into and the metric's value range mapped onto that rect's vertical extent.
/// </summary>
internal readonly record struct ChartPane(Rect Rect, double Min, double Max)
{
    /// <summary>Maps a metric value to a pixel Y coordinate (a larger value draws higher up).</summary>
    public double Y(double value) => Rect.Bottom - (value - Min) / (Max - Min) * Rect.Height;

    /// <summary>Maps a pixel Y coordinate back to a metric value (the inverse of <see cref="Y"/>).</summary>
    public double Value(double y) => Min + (Rect.Bottom - y) / Rect.Height * (Max - Min);

    /// <summary>Whether a pixel Y coordinate falls inside the pane's vertical extent.</summary>
    public bool Contains(double y) => y >= Rect.Top && y <= Rect.Bottom;
}
