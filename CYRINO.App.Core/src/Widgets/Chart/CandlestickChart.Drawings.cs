/*
 * Handles user drawings on the candlestick chart. Styled properties hold the drawing list, the
 * active tool, the selection, the lock, hide and magnet flags, and the style for new drawings.
 * Chart points (time, price) are mapped to and from screen coordinates through the bar positions
 * and the price pane. On each render, DrawDrawings paints every visible drawing, then the preview
 * of the armed tool, then the handles of the selected drawing. It rebuilds _drawn with the screen
 * points, text box and paint of each painted drawing. Changing the tool or mode discards
 * in-progress input. Pens and brushes are cached by color, line style and width.
 */
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input.Platform;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Media.TextFormatting;
using Avalonia.Threading;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    public IReadOnlyList<ChartDrawingDto>? Drawings
    {
        get => GetValue(DrawingsProperty);
        set => SetValue(DrawingsProperty, value);
    }

    public bool IsDrawingMode
    {
        get => GetValue(IsDrawingModeProperty);
        set => SetValue(IsDrawingModeProperty, value);
    }

    public ChartDrawingKind? DrawingTool
    {
        get => GetValue(DrawingToolProperty);
        set => SetValue(DrawingToolProperty, value);
    }

    public string? SelectedDrawingId
    {
        get => GetValue(SelectedDrawingIdProperty);
        set => SetValue(SelectedDrawingIdProperty, value);
    }

    public bool DrawingsLocked
    {
        get => GetValue(DrawingsLockedProperty);
        set => SetValue(DrawingsLockedProperty, value);
    }

    public bool DrawingsHidden
    {
        get => GetValue(DrawingsHiddenProperty);
        set => SetValue(DrawingsHiddenProperty, value);
    }

    public bool DrawingMagnet
    {
        get => GetValue(DrawingMagnetProperty);
        set => SetValue(DrawingMagnetProperty, value);
    }

    public ChartDrawingStyleDto? NewDrawingStyle
    {
        get => GetValue(NewDrawingStyleProperty);
        set => SetValue(NewDrawingStyleProperty, value);
    }

    /// <summary>
    /// Returns null unless the chart is in drawing mode, drawings are shown and unlocked, and bars
    /// and a price pane exist. Otherwise it returns the drawing carried by the first element of
    /// HitDrawing's result.
    /// </summary>
    public ChartDrawingDto? GetDrawingAt(Point position)
    {
        if (!IsDrawingMode || DrawingsHidden || DrawingsLocked || !CanMapDrawings)
            return null;

        var hit = HitDrawing(position);
        return hit?.Item1.Drawing;
    }

    /// <summary>
    /// Gives the price difference that spans 16 pixels from the top of the price pane, measured
    /// with the pane's pixel-to-price mapping. Returns 0 when there is no price pane.
    /// </summary>
    public double GetPasteOffsetPrice()
    {
        if (_pricePane is not { } pane)
            return 0;
        return pane.Value(pane.Rect.Top + 16) - pane.Value(pane.Rect.Top);
    }

    public event Action<ChartDrawingKind, IReadOnlyList<ChartDrawingPointDto>>? DrawingCreated;
    public event Action<string, IReadOnlyList<ChartDrawingPointDto>>? DrawingEdited;
    public event Action<string>? DrawingTextEditRequested;

    /// <summary>
    /// An armed tool and editing exclude each other. Editing needs drawing mode with no tool
    /// selected, and drawings that are neither locked nor hidden.
    /// </summary>
    private bool IsDrawingToolArmed => IsDrawingMode && DrawingTool is not null;
    private bool CanEditDrawings => IsDrawingMode && DrawingTool is null && !DrawingsLocked && !DrawingsHidden;
    private TimeSpan BarLength => ChartTimeframeHelpers.GetBarLength(Timeframe);

    /// <summary>Esc: cancel an in-progress edit or the points placed so far.</summary>
    public bool CancelDrawing()
    {
        // An active edit is cancelled first, leaving placed points alone, so a second call then
        // clears those points. Returns false only when there is no edit, no placed points and no
        // stroke.
        if (_edit is not null)
        {
            _edit = null;
            InvalidateVisual();
            return true;
        }

        if (_newPoints.Count == 0 && _stroke is null)
            return false;
        ResetDrawingInput();
        return true;
    }

    /// <summary>
    /// Clears the placed points, the pending press position and the freehand stroke, then repaints
    /// so the preview disappears.
    /// </summary>
    private void ResetDrawingInput()
    {
        _newPoints.Clear();
        _newPressAt = null;
        _stroke = null;
        InvalidateVisual();
    }

    private void OnDrawingPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        // Switching the tool or the mode drops placed points, the stroke and any edit. Hover is
        // then recomputed for the last known pointer position.
        if (change.Property == DrawingToolProperty || change.Property == IsDrawingModeProperty)
        {
            ResetDrawingInput();
            _edit = null;
            UpdateHandleHover(_pointer);
            return;
        }

        // Locking or hiding only ends the active edit, while placed points of an armed tool are
        // kept.
        if (change.Property == DrawingsLockedProperty || change.Property == DrawingsHiddenProperty)
        {
            _edit = null;
            UpdateHandleHover(_pointer);
        }
    }

    /// <summary>
    /// ToScreen and ToChartPoint dereference Bars and _pricePane without checks, so they must run
    /// only after this is true.
    /// </summary>
    private bool CanMapDrawings => Bars is { Count: > 0 } && _pricePane is not null;

    /// <summary>Chart point → screen (x,y).</summary>
    private (double X, double Y) ToScreen(ChartDrawingPointDto point)
    {
        // The bar position may be fractional; the helper turns the stored time into a position
        // using the timeframe's bar length.
        var position = ChartDrawingHelpers.GetBarPosition(Bars!, point.Time, BarLength);
        return (ChartViewportHelpers.GetPositionX(position, _rightEdge, _plot.Right, _barSpacing), _pricePane!.Value.Y(point.Price));
    }

    /// <summary>Inverse of the bar X.</summary>
    private double GetPositionAt(double x) => ChartViewportHelpers.GetPositionAt(x, _rightEdge, _plot.Right, _barSpacing);

    /// <summary>Screen point → chart point, snapped to the nearest bar when <paramref name="snap"/> and then magnetized when the magnet is on.</summary>
    private ChartDrawingPointDto ToChartPoint(Point position, bool snap)
    {
        var pane = _pricePane!.Value;
        var bar = GetPositionAt(position.X);
        // Rounds half up to the nearest bar: 12.4 becomes floor(12.9) = 12, while 12.5 becomes 13.
        if (snap)
            bar = Math.Floor(bar + 0.5);
        // Y is clamped to the pane first, so a pointer above or below the pane yields the pane's
        // edge price.
        var price = pane.Value(Math.Clamp(position.Y, pane.Rect.Top, pane.Rect.Bottom));
        // The magnet applies only together with snapping, so non-snapping tools keep the raw
        // price.
        if (snap && DrawingMagnet)
            price = ChartDrawingHelpers.GetMagnetPrice(Bars!, bar, price);
        return new ChartDrawingPointDto { Time = ChartDrawingHelpers.GetTimeAt(Bars!, bar, BarLength), Price = price };
    }

    private DrawingPaint GetPaint(ChartDrawingStyleDto? style)
    {
        // A missing style falls back to the built-in trend-line style, so every drawing without a
        // style shares one cache entry.
        style ??= ChartDrawingHelpers.GetBuiltInStyle(ChartDrawingKind.TrendLine);
        var key = (style.Color, style.LineStyle, style.LineWidth);
        if (_paints.TryGetValue(key, out var existing))
            return existing;

        // An unparseable color string falls back to a fixed default color instead of throwing.
        var parsed = Color.TryParse(style.Color, out var c) ? c : Color.Parse("#2962FF");
        // A non-finite width becomes 1.5, then every width is clamped to 1–4: 6 gives 4, and NaN
        // gives 1.5.
        var width = Math.Clamp(double.IsFinite(style.LineWidth) ? style.LineWidth : 1.5, 1, 4);
        var dash = GetDashes(style.LineStyle);
        var dashStyle = dash is not null ? new ImmutableDashStyle(dash, 0) : null;
        var brush = new ImmutableSolidColorBrush(parsed);
        // Holds the solid brush, a 0.15-opacity fill, the main pen with the style's dashes, and
        // three thin pens with fixed widths or dash patterns. All of them derive from the same
        // color.
        var item = new DrawingPaint(
            brush,
            new ImmutableSolidColorBrush(parsed, 0.15),
            new ImmutablePen(brush, width, dashStyle),
            new ImmutablePen(brush, 1d, new ImmutableDashStyle([4, 3], 0)),
            new ImmutablePen(brush, 1.5),
            new ImmutablePen(brush, 1d, new ImmutableDashStyle([2, 2], 0)),
            width,
            dashStyle);
        // Keep the cache bounded.
        if (_paints.Count > 64)
            _paints.Clear();
        // The check runs before the insert, so the cache grows to 65 entries and is cleared when
        // the next new key arrives.
        _paints[key] = item;
        return item;
    }

    /// <summary>
    /// Drops hidden levels and sorts the rest by ascending value, so levels are drawn in value
    /// order.
    /// </summary>
    private static List<ChartDrawingFibLevelDto> VisibleLevels(IReadOnlyList<ChartDrawingFibLevelDto> levels) =>
        levels.Where(x => x.IsVisible).OrderBy(x => x.Value).ToList();

    /// <summary>
    /// Horizontal bounds come from the pane's rect, while the vertical test uses the pane's own
    /// Contains.
    /// </summary>
    private bool IsOnPriceChart(Point position) => _pricePane is { } pane
                                                   && position.X >= pane.Rect.Left && position.X <= pane.Rect.Right && pane.Contains(position.Y);

    private void DrawDrawings(DrawingContext context, Rect plot, int decimals)
    {
        // _drawn holds only what this pass painted, and stays empty when the drawings cannot be
        // mapped.
        _drawn.Clear();
        if (!CanMapDrawings)
            return;

        if (!DrawingsHidden)
            foreach (var drawing in Drawings ?? [])
            {
                if (drawing.IsHidden)
                    continue;
                // The drawing being edited renders from the edit's current points, so the edit
                // shows live before it is committed.
                var points = _edit?.Drawing.Id == drawing.Id ? _edit.Current : drawing.Points;
                // Drawings whose point count is invalid for their kind are skipped and never enter
                // _drawn.
                if (!ChartDrawingHelpers.HasValidPointCount(drawing.Kind, points.Count))
                    continue;
                var screen = points.Select(ToScreen).ToArray();
                var paint = GetPaint(drawing.Style);
                var textBox = DrawDrawing(context, plot, drawing.Kind, points, screen, drawing.Text, decimals, paint, drawing.FibLevels);
                _drawn.Add(new DrawnDrawing(drawing, screen, textBox, paint));
            }

        DrawNewDrawing(context, plot, decimals);

        // Selection handles appear only in drawing mode, and only for a selected drawing that was
        // painted this pass.
        if (!IsDrawingMode || SelectedDrawingId is not { } selectedId)
            return;
        var selected = _drawn.FirstOrDefault(x => x.Drawing.Id == selectedId);
        if (selected is null)
            return;
        // A drawing with a text box gets an outline 2 pixels larger on each side.
        if (selected.TextBox is { } box)
            context.DrawRectangle(null, selected.Paint.TextOutline, box.Inflate(2));
        // Handles sit only at the kind's editable anchor indices. A locked drawing's handles are
        // filled with its own brush; otherwise they use the chart background.
        foreach (var i in ChartDrawingHelpers.GetEditableAnchors(selected.Drawing.Kind, selected.Points.Length))
        {
            var (x, y) = selected.Points[i];
            context.DrawEllipse(
                selected.Drawing.IsLocked ? selected.Paint.Brush : Background, // filled while locked
                selected.Paint.Anchor,
                new(x, y),
                4,
                4);
        }
    }

    private static Point Pt((double X, double Y) p) => new(p.X, p.Y);

    /// <summary>The tool's preview. Multi-point tools show the points placed so far plus the pointer as the next anchor.</summary>
    private void DrawNewDrawing(DrawingContext context, Rect plot, int decimals)
    {
        // An active freehand stroke with at least two points is drawn as a polyline and ends the
        // preview. _stroke already holds screen coordinates.
        if (!IsDrawingToolArmed || DrawingTool is not { } kind)
            return;

        if (_stroke is { Count: > 1 } stroke)
        {
            DrawStroke(context, stroke, GetPaint(NewDrawingStyle));
            return;
        }

        if (_newPoints.Count == 0 || _pointer is not { } pointer)
            return;

        // The pointer becomes a provisional last point, snapped when the tool snaps, so the shape
        // follows the mouse before the next click.
        var points = new List<ChartDrawingPointDto>(_newPoints) { ToChartPoint(pointer, ChartDrawingHelpers.SnapsToBars(kind)) };
        var screen = points.Select(ToScreen).ToArray();
        // Without a new-drawing style, the preview uses the tool's own built-in style rather than
        // the trend-line default of GetPaint.
        var paint = GetPaint(NewDrawingStyle ?? ChartDrawingHelpers.GetBuiltInStyle(kind));
        DrawDrawing(context, plot, kind, points, screen, null, decimals, paint, ChartDrawingHelpers.GetDefaultFibLevels(kind));
        // Handles are drawn on every point, the provisional pointer point included.
        foreach (var (x, y) in screen)
            context.DrawEllipse(Background, paint.Anchor, new(x, y), 4, 4);
    }

    /// <summary>Draws one drawing and returns its text box (visible rect) when it has one.</summary>
    private Rect? DrawDrawing(DrawingContext context, Rect plot, ChartDrawingKind kind, IReadOnlyList<ChartDrawingPointDto> points,
        (double X, double Y)[] screen, string? text, int decimals, DrawingPaint paint, IReadOnlyList<ChartDrawingFibLevelDto> fibLevels)
    {
        // Works in three passes. The first switch handles kinds drawn outside the price pane: the
        // vertical line spans the whole plot with a time label below it, and horizontal and price
        // lines put a label on the axis. The second switch runs under the pane clip for one-point
        // kinds. The third switch covers kinds that need two or more points. Only Footprint
        // returns a box.
        var priceRect = _pricePane!.Value.Rect;
        var (pl, pt, pr, pb) = (priceRect.Left, priceRect.Top, priceRect.Right, priceRect.Bottom);
        var a = screen[0];
        switch (kind)
        {
            case ChartDrawingKind.VerticalLine:
                // Rounding and adding 0.5 puts a 1-pixel line on a pixel center, so 100.3 becomes
                // 100.5.
                var x = Math.Round(a.X) + 0.5;
                // A vertical line outside the plot is skipped entirely, label included.
                if (x < plot.Left || x > plot.Right)
                    return null;
                context.DrawLine(paint.Pen, new(x, plot.Top), new(x, plot.Bottom));
                var label = Text(FormatTime(ToShown(points[0].Time)), 11, Background);
                // Centers the time label on the line with 4 pixels of padding on each side, just
                // below the plot.
                var timeBox = new Rect(x - label.Width / 2 - 4, plot.Bottom + 2, label.Width + 8, label.Height + 2);
                context.DrawRectangle(paint.Brush, null, timeBox);
                context.DrawText(label, new Point(timeBox.X + 4, timeBox.Y + 1));
                return null;
            case ChartDrawingKind.HorizontalLine or ChartDrawingKind.PriceLine:
                // The axis label is drawn before the clip is pushed because it sits to the right
                // of the price rect.
                DrawDrawingPrice(context, priceRect, a.Y, points[0].Price, decimals, paint.Brush);
                break;
        }

        // The clip stays in force until the method returns.
        using var clip = context.PushClip(priceRect);
        switch (kind)
        {
            case ChartDrawingKind.HorizontalLine or ChartDrawingKind.PriceLine:
                var lineY = Math.Round(a.Y) + 0.5;
                // A horizontal line spans the whole pane width, while a price line starts at its
                // anchor and runs to the right edge.
                var startX = kind == ChartDrawingKind.HorizontalLine ? priceRect.Left : a.X;
                context.DrawLine(paint.Pen, new(startX, lineY), new(priceRect.Right, lineY));
                break;
            case ChartDrawingKind.Footprint:
                var textLabel = Text(text ?? "", FootprintTextRowHeight, paint.Brush);
                textLabel.MaxTextWidth = 320;
                var textPosition = new Point(a.X, a.Y - textLabel.Height / 2);
                context.DrawText(textLabel, textPosition);
                // The returned box is at least 8 pixels wide, so empty text still gets an outline
                // and a box.
                return new Rect(textPosition, new Size(Math.Max(8, textLabel.Width), textLabel.Height));
            case ChartDrawingKind.Brush:
                DrawStroke(context, screen, paint);
                break;
        }

        // One-point kinds end here. A brush stroke reaching the next switch matches no case.
        if (screen.Length < 2)
            return null;
        var b = screen[1];
        switch (kind)
        {
            // Two-point straight segments centralize coordinate math via GetLine per kind.
            case ChartDrawingKind.TrendLine or ChartDrawingKind.HorizontalRay or ChartDrawingKind.InfoLine or ChartDrawingKind.Arrow:
                // When GetLine yields nothing, no shaft is drawn, but an arrow still gets its
                // head.
                if (ChartDrawingHelpers.GetLine(kind, a, b, (pl, pt, pr, pb)) is var (start, end))
                    context.DrawLine(paint.Pen, Pt(start), Pt(end));
                if (kind == ChartDrawingKind.Arrow) // head comes after the shaft so the shaft never overwrites it
                {
                    // The head size grows with the line width: a width of 2 gives 12.
                    var (left, right) = ChartDrawingHelpers.GetArrowHead(a, b, 10 + paint.Width);
                    DrawPolygon(context, paint.Brush, paint.Anchor, [b, left, right]);
                }

                break;
            case ChartDrawingKind.Rectangle:
                context.DrawRectangle(paint.Fill, paint.Pen, Box(a, b));
                break;
            case ChartDrawingKind.Ellipse:
                context.DrawEllipse(paint.Fill, paint.Pen, new((a.X + b.X) / 2, (a.Y + b.Y) / 2), Math.Abs(b.X - a.X) / 2,
                    Math.Abs(b.Y - a.Y) / 2);
                break;
            case ChartDrawingKind.ParallelChannel:
                // With only two points placed, the channel previews as its base line.
                if (screen.Length < 3)
                    context.DrawLine(paint.Pen, Pt(a), Pt(b));
                else
                    DrawChannel(context, a, b, screen[2], paint);

                break;
            case ChartDrawingKind.RegressionChannel:
                if (screen.Length < 3)
                    context.DrawLine(paint.Pen, Pt(a), Pt(b));
                else
                    DrawPolygon(context, paint.Fill, paint.Pen, [a, b, screen[2]]);
                break;
            case ChartDrawingKind.FibRetracement:
                DrawFibRetracement(context, points, a, b, paint, fibLevels);
                break;
            case ChartDrawingKind.FibExtension:
                // With two points, the extension shows only the guide line between them.
                if (screen.Length < 3)
                    context.DrawLine(paint.Guide, Pt(a), Pt(b));
                else
                    DrawFibExtension(context, points, a, b, screen[2], paint, fibLevels);
                break;
            case ChartDrawingKind.PriceRange:
                DrawPriceRange(context, points, a, b, decimals, paint);
                break;
            case ChartDrawingKind.DateRange:
                DrawDateRange(context, points, a, b, paint);
                break;
        }

        return null;
    }

    private void DrawDrawingPrice(DrawingContext context, Rect priceRect, double y, double price, int decimals, IBrush brush)
    {
        // The label is skipped when the pixel-aligned line falls outside the pane vertically.
        y = Math.Round(y) + 0.5;
        if (y < priceRect.Top || y > priceRect.Bottom)
            return;
        // Formats with the given number of decimals in the current culture; for example, 2
        // decimals gives "1,234.50" under en-US.
        var label = Text(price.ToString("N" + decimals, System.Globalization.CultureInfo.CurrentCulture), 11, LabelBrush);
        context.DrawRectangle(brush, null, new(priceRect.Right, y - label.Height / 2 - 2, _priceAxisWidth, label.Height + 4));
        context.DrawText(label, new(AxisLabelX(priceRect), y - label.Height / 2));
    }

    /// <summary>
    /// Normalizes the corners so their order does not matter: a(10,50) and b(4,20) give x 4, y 20,
    /// width 6, height 30.
    /// </summary>
    private static Rect Box((double X, double Y) a, (double X, double Y) b) =>
        new(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y));

    private static void DrawPolygon(DrawingContext context, IBrush? fill, IPen? pen, IReadOnlyList<(double X, double Y)> corners)
    {
        var geometry = new StreamGeometry();
        using (var gc = geometry.Open())
        {
            // The figure is filled only when a fill brush is given, and it is always closed.
            gc.BeginFigure(Pt(corners[0]), fill is not null);
            for (var i = 1; i < corners.Count; i++)
                gc.LineTo(Pt(corners[i]));
            gc.EndFigure(true);
        }

        context.DrawGeometry(fill, pen, geometry);
    }

    private static void DrawStroke(DrawingContext context, IReadOnlyList<(double X, double Y)> points, DrawingPaint paint)
    {
        // Fewer than two points draw nothing. The stroke is an open, unfilled polyline.
        if (points.Count < 2)
            return;

        var geometry = new StreamGeometry();
        using (var gc = geometry.Open())
        {
            gc.BeginFigure(Pt(points[0]), false);
            for (var i = 1; i < points.Count; i++)
                gc.LineTo(Pt(points[i]));
            gc.EndFigure(false);
        }

        context.DrawGeometry(null, paint.Pen, geometry);
    }

    private static void DrawChannel(DrawingContext context, (double X, double Y) a, (double X, double Y) b, (double X, double Y) c, DrawingPaint paint)
    {
        // The offset is a vertical shift taken from the third point. The parallel edge copies a–b
        // shifted by it, and a guide line runs at half the offset.
        var offset = ChartDrawingHelpers.GetChannelOffset(a, b, c);
        (double X, double Y) shiftedA = (a.X, a.Y + offset);
        (double X, double Y) shiftedB = (b.X, b.Y + offset);
        DrawPolygon(context, paint.Fill, null, [a, b, shiftedB, shiftedA]);
        context.DrawLine(paint.Pen, Pt(a), Pt(b));
        context.DrawLine(paint.Pen, Pt(shiftedA), Pt(shiftedB));
        context.DrawLine(paint.Guide, new(a.X, a.Y + offset / 2), new(b.X, b.Y + offset / 2));
    }

    private void DrawFibRetracement(DrawingContext context, IReadOnlyList<ChartDrawingPointDto> points, (double X, double Y) a, (double X, double Y) b,
        DrawingPaint paint, IReadOnlyList<ChartDrawingFibLevelDto> levels)
    {
        // Levels span the horizontal extent of the two anchors in either order. Each level gets
        // its screen Y from the anchor pixels and its price from the anchor prices, both through
        // the same helper.
        var left = Math.Min(a.X, b.X);
        var right = Math.Max(a.X, b.X);
        context.DrawLine(paint.Guide, Pt(a), Pt(b));
        DrawFibLevels(context, paint, levels,
            level => ChartDrawingHelpers.GetFibRetracementPrice(a.Y, b.Y, level),
            level => ChartDrawingHelpers.GetFibRetracementPrice(points[0].Price, points[1].Price, level),
            left,
            right);
    }
}
