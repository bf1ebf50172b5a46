using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Watchlist;

/// <summary>
/// A trend line for the watchlist table: close samples stroked as a polyline
/// (PositiveBrush while the series is up, otherwise NegativeBrush), plus a dashed
/// hairline at the reference value. The sample math lives in SparklineHelpers.
/// </summary>
public class WatchlistSparkline : Control
{
    public static readonly StyledProperty<SparklineDto?> LineProperty =
        AvaloniaProperty.Register<WatchlistSparkline, SparklineDto?>(nameof(Line));

    public SparklineDto? Line
    {
        get => GetValue(LineProperty);
        set => SetValue(LineProperty, value);
    }

    private static readonly IBrush Fallback = new ImmutableSolidColorBrush(Colors.Gray);

    /// <summary>
    /// Any change to Line invalidates the visual and triggers a fresh Render.
    /// </summary>
    static WatchlistSparkline()
        => AffectsRender<WatchlistSparkline>(LineProperty);

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        var dto = Line;
        if (dto is null) return;

        // Inset 1.5 top and 1.5 bottom so the 1.25-wide path half-width
        // (0.625) is not clipped by the control bounds.
        double width = Bounds.Width;
        // Subtracting 3 leaves the 1.5 inset at top and bottom; every projected Y is shifted down
        // by 1.5 below to match, so a 30-high control projects into 27.
        double height = Bounds.Height - 3;
        // Controls 4 wide or 4 high or smaller draw nothing, and a zero or negative height never
        // reaches the projection.
        if (width <= 4 || height <= 4) return;

        var (points, refY) = SparklineHelpers.Project(dto, width, height);
        // A polyline needs two points; one or none leaves only the background.
        if (points.Count < 2) return;

        // Reference hairline (SecondaryText at 0.5), drawn beneath the path so
        // the close line stays dominant where the two cross.
        if (refY is { } ry)
        {
            // The dispose ends the opacity scope, so the close path is drawn at full opacity.
            using (context.PushOpacity(0.5))
                context.DrawLine(
                    new Pen(Find("SecondaryText"), 1, new DashStyle(new double[] { 2, 2 }, 0)),
                    new Point(0, ry + 1.5), new Point(width, ry + 1.5));
        }

        var geometry = new StreamGeometry();
        using (var sctx = geometry.Open())
        {
            sctx.BeginFigure(new Point(points[0].X, points[0].Y + 1.5), isFilled: false);
            for (int i = 1; i < points.Count; i++)
                sctx.LineTo(new Point(points[i].X, points[i].Y + 1.5));
            sctx.EndFigure(false);
        }

        var brush = Find(SparklineHelpers.IsUp(dto) ? "PositiveBrush" : "NegativeBrush");
        context.DrawGeometry(null, new Pen(brush, 1.25) { LineJoin = PenLineJoin.Round }, geometry);
    }

    private IBrush Find(string key)
    {
        // A missing key or a non-brush resource falls back to gray, so a theme without these keys
        // still renders.
        if (this.TryFindResource(key, ActualThemeVariant, out var value) && value is IBrush brush)
            return brush;

        return Fallback;
    }
}
