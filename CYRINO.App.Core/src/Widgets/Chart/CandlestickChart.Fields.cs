/*
 * Part of the candlestick chart control: it draws profile-style candle bodies with value-area and
 * point-of-control lines, and holds the control's per-instance state. That state includes pane
 * geometry, cached drawing paints, trade fill and leg data, and lists of on-screen rectangles
 * paired with alert, order-line, legend and event ids. It also declares the layout and drawing
 * records the other parts of the class share.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    private static void DrawProfileBody(DrawingContext context, BarDto bar, double x, double width, ChartPane price)
    {
        // Rounding and adding 0.5 centres one-pixel strokes on a pixel, so x = 10.3 gives 10.5.
        var center = Math.Round(x) + 0.5;
        var left = Math.Round(x - width / 2d) + 0.5;
        // The right edge stays at least 2 px past the left edge, so very narrow bars still show a
        // body.
        var right = Math.Max(left + 2d, Math.Round(x + width / 2d) - 0.5);
        var top = Math.Round(price.Y(Math.Max(bar.Open, bar.Close))) + 0.5;
        // The higher of open and close has the smaller Y, so it sets the top. The bottom sits at
        // least 1 px below the top, so a bar with open equal to close still draws a box.
        var bottom = Math.Max(top + 1d, Math.Round(price.Y(Math.Min(bar.Open, bar.Close))) + 0.5);
        DrawWick(context, ProfileCandlePen, center, price.Y(bar.High), top, price.Rect);
        DrawWick(context, ProfileCandlePen, center, price.Y(bar.Low), bottom, price.Rect);
        // Bars with close at or above open get no fill, leaving a hollow box; down bars are filled
        // with the down brush.
        context.DrawRectangle(bar.Close >= bar.Open ? null : ProfileDownBrush, ProfileCandlePen, new Rect(left, top, right - left, bottom - top));
    }

    private static void DrawProfileMarkers(DrawingContext context, FootprintFrame frame, IReadOnlyList<FootprintRowDto> rows, double left, double right, ChartPane price, Rect priceRect)
    {
        var valueArea = FootprintHelpers.GetValueArea(rows, 0.7);
        // When no value area comes back, no markers are drawn at all.
        if (!valueArea.HasValue)
            return;

        var (lowIndex, highIndex) = valueArea.Value;
        var tick = frame.Footprint.TickSize;
        using (context.PushClip(priceRect))
        {
            // The lines sit half a tick beyond the edge rows, on row boundaries. With a tick of
            // 0.25 and a low row priced at 100, the low line falls at 99.875.
            DrawMarker(ProfileValueAreaHighPen, price.Y(rows[highIndex].HighPrice + tick / 2d));
            DrawMarker(ProfileValueAreaLowPen, price.Y(rows[lowIndex].Price - tick / 2d));
            for (var i = 0; i < rows.Count; i++)
            {
                // Each row flagged as POC gets its own line, midway between that row's outer
                // boundaries.
                if (rows[i].IsPoc)
                    DrawMarker(ProfilePocPen, (price.Y(rows[i].HighPrice + tick / 2d) + price.Y(rows[i].Price - tick / 2d)) / 2d);
            }
        }

        void DrawMarker(IPen pen, double y)
        {
            y = Math.Round(y) + 0.5;
            context.DrawLine(pen, new Point(left, y), new Point(right, y));
        }
    }

    private int _priceDecimals = 2;
    private readonly List<(double Y, Rect Chip, string Id)> _alertLines = [];
    private readonly List<(Rect Chip, string Id)> _alertCloseButtons = [];
    private IReadOnlyList<(bool Changed, double? Thickness)> _kagiThickness = [];
    private double _priceAxisWidth = 56;
    private double _barSpacing = 8;
    private (int I, ExecutionDto Exe)[] _fillBars = [];
    private (int Start, int End, TradeLegDto Leg)[] _legBars = [];
    private bool _tradesDirty = true;
    private readonly List<ChartFillMarkerDto> _fillMarkers = [];
    private ChartPane[] _panes = [];
    /// <summary>
    /// Paints are keyed by colour, line style and width, so drawings with the same look share one
    /// DrawingPaint.
    /// </summary>
    private readonly Dictionary<(string Color, ChartDrawingLineStyle Style, double Width), DrawingPaint> _paints = [];
    private readonly List<DrawnDrawing> _drawn = [];
    private readonly List<ChartDrawingPointDto> _newPoints = [];
    private readonly List<(Rect Bounds, string Text)> _economicEventTags = [];
    private readonly List<(Rect Rect, string Id)> _legendRows = [];
    private readonly List<(Rect Button, string Id, ChartIndicatorAction Action)> _legendButtons = [];
    private readonly List<(double Y, Rect Chip, ChartOrderLineDto Line)> _orderLines = [];

    public CandlestickChart()
    {
    }

    /// <summary>
    /// Start and End index the visible bars, and Low and High bound the price scale.
    /// </summary>
    private readonly record struct ChartLayout(
        Rect Plot,
        Rect PriceRect,
        Rect VolumeRect,
        ChartPane Price,
        ChartPane Volume,
        List<(ChartPane Area, IndicatorResultDto Result)> Panes,
        double RightEdge,
        int Start,
        int End,
        double Low,
        double High,
        double Step,
        int Decimals);

    private sealed record DrawingPaint(
        ImmutableSolidColorBrush Brush,
        ImmutableSolidColorBrush Fill,
        IPen Pen,
        IPen Guide,
        IPen Anchor,
        IPen TextOutline,
        double Width,
        ImmutableDashStyle? Dash);

    private sealed partial record DrawnDrawing(
        ChartDrawingDto Drawing,
        (double X, double Y)[] Points,
        Rect? TextBox,
        DrawingPaint Paint);
}
