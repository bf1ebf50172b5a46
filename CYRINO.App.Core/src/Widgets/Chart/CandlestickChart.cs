using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using System.Globalization;
using Math = System.Math;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    /// <summary>
    /// True when <paramref name="next"/> adds an earlier block in front of
    /// <paramref name="previous"/> while still reaching its last bar.
    /// </summary>
    bool IsPriceBasedPrepend(IReadOnlyList<BarDto>? previous, IReadOnlyList<BarDto>? next)
    {
        // Requires both lists non-empty, so an empty or null series on either side never counts as
        // a prepend; a list that only appends at the end fails the first-time check.
        return IsPriceBased &&
            previous is not null && previous.Count > 0 &&
            next is not null && next.Count > 0 &&
            next[0].Time < previous[0].Time &&
            next[^1].Time >= previous[^1].Time;
    }

    /// <summary>
    /// Draws the visible bars in the chart's selected bar style.
    /// </summary>
    void DrawStyledBars(
        DrawingContext context,
        IReadOnlyList<BarDto>? bars,
        Viewport view,
        Func<double, double> y,
        Rect priceRect)
    {
        // Line-like styles, Kagi and point-and-figure each take their own path; every other style
        // falls through to the per-bar loop below.
        switch (BarStyle)
        {
            case ChartBarStyle.Line:
            case ChartBarStyle.LineWithMarkers:
            case ChartBarStyle.StepLine:
            case ChartBarStyle.Area:
            case ChartBarStyle.Baseline:
                DrawCloseLine(context, bars, view, y, priceRect);
                break;

            case ChartBarStyle.Kagi:
                DrawKagi(context, bars, view, y);
                break;

            case ChartBarStyle.PointAndFigure:
                DrawPointAndFigure(context, bars, view, y);
                break;

            default:
            {
                // Floored at one pixel so a heavily zoomed-out view still draws something; at a
                // spacing of 10 the width is 7.
                var halfWidth = Math.Max(1d, view.BarSpacing * 0.7);
                // Stays zero for every style but Volume, and also when every visible bar has zero
                // volume, which sends Volume columns to the fixed width.
                decimal maxVolume = 0m;
                if (BarStyle == ChartBarStyle.VolumeCandles)
                {
                    // Normalised across the visible range, so the largest volume in view gets the widest column.
                    for (var i = view.Start; i < view.End; i++)
                        maxVolume = Math.Max(maxVolume, bars![i].Volume);
                }

                // Only bars inside [Start, End) are drawn; End is exclusive.
                for (var index = view.Start; index < view.End; index++)
                {
                    var bar = bars![index];
                    var cx = view.X(index);

                    // Snapping vertical lines to the half pixel keeps them one crisp pixel wide.
                    var crisp = Math.Round(cx) + 0.5;
                    // The first bar in the series has no predecessor, so it is compared with its
                    // own open instead.
                    var previousClose = index > 0 ? bars[index - 1].Close : bar.Open;
                    // Colour follows the move from the previous close, not the bar's own open; an
                    // unchanged close counts as up.
                    var up = bar.Close >= previousClose;

                    switch (BarStyle)
                    {
                        case ChartBarStyle.OhlcBars:
                        {
                            var pen = up ? UpPen : DownPen;
                            var top = y(Math.Max(bar.Open, bar.Close));
                            var bottom = y(Math.Min(bar.Open, bar.Close));
                            DrawWick(context, pen, crisp, y(bar.High), top, priceRect);
                            DrawWick(context, pen, crisp, y(bar.Low), bottom, priceRect);

                            // Only a strictly rising bar gets the hollow body, and only once it is
                            // at least 3 pixels wide, since a narrower outline would read as a
                            // solid block.
                            if (bar.Close > bar.Open && halfWidth >= 3)
                            {
                                // A hollow body against the chart, walled with the colour
                                // instead of filled solid.
                                var left = Math.Round(cx - halfWidth / 2d) + 0.5;
                                // Kept at least 2 pixels wide so both walls of the outline stay
                                // visible.
                                var right = Math.Max(left + 2, Math.Round(cx + halfWidth / 2d) - 0.5);
                                var bodyTop = Math.Round(top) + 0.5;
                                // At least one pixel tall, so an almost flat body still shows.
                                var bodyBottom = Math.Max(bodyTop + 1, Math.Round(bottom) + 0.5);
                                context.DrawRectangle(Background, pen, new Rect(left, bodyTop,
                                    right - left, bodyBottom - bodyTop));
                                break;
                            }

                            // A falling bar, a flat bar, or any bar too narrow for the outline
                            // gets a solid body.
                            context.DrawRectangle(up ? UpBrush : DownBrush, null,
                                new Rect(cx - halfWidth / 2d, top, halfWidth, Math.Max(1d, bottom - top)));
                            break;
                        }

                        case ChartBarStyle.VolumeCandles:
                        {
                            // Width scales with volume against the visible maximum: at a spacing
                            // of 10 and half the maximum volume the column is 4.75 pixels wide,
                            // never below 1.
                            var columnWidth = maxVolume > 0m
                                ? Math.Max(1d, view.BarSpacing * 0.95 * (double)(bar.Volume / maxVolume))
                                : halfWidth;
                            // Unlike the Bars style, colour here follows the bar's own open and
                            // close.
                            var pen = bar.Close >= bar.Open ? UpPen : DownPen;
                            var top = y(Math.Max(bar.Open, bar.Close));
                            var bottom = y(Math.Min(bar.Open, bar.Close));
                            DrawWick(context, pen, crisp, y(bar.High), top, priceRect);
                            DrawWick(context, pen, crisp, y(bar.Low), bottom, priceRect);
                            context.DrawRectangle(bar.Close >= bar.Open ? UpBrush : DownBrush, null,
                                new Rect(cx - columnWidth / 2d, top, columnWidth, Math.Max(1d, bottom - top)));
                            break;
                        }

                        case ChartBarStyle.OpenClose:
                        case ChartBarStyle.Ticks:
                        {
                            // OpenClose is coloured by the bar's own open and close; Ticks by the
                            // move from the previous close.
                            var pen = BarStyle == ChartBarStyle.OpenClose ? (bar.Close >= bar.Open ? UpPen : DownPen) : (up ? UpPen : DownPen);
                            // The tick length is half the bar width, rounded, and never under one
                            // pixel.
                            var tick = Math.Max(1d, Math.Round(halfWidth / 2d));
                            // Clamped into the plot so a zoomed-out viewport can never
                            // hand DrawLine an endpoint thousands of pixels off-screen.
                            var top = Math.Clamp(y(bar.High), priceRect.Top, priceRect.Bottom);
                            var bottom = Math.Clamp(y(bar.Low), priceRect.Top, priceRect.Bottom);
                            context.DrawLine(pen, new Point(crisp, top), new Point(crisp, bottom));
                            var closeY = Math.Round(y(bar.Close)) + 0.5;
                            context.DrawLine(pen, new Point(crisp, closeY), new Point(crisp + tick, closeY));
                            if (BarStyle == ChartBarStyle.OpenClose)
                            {
                                var openY = Math.Round(y(bar.Open)) + 0.5;
                                context.DrawLine(pen, new Point(crisp - tick, openY), new Point(crisp, openY));
                            }
                            break;
                        }

                        case ChartBarStyle.HighLow:
                        {
                            var top = Math.Clamp(y(bar.High), priceRect.Top, priceRect.Bottom);
                            var bottom = Math.Clamp(y(bar.Low), priceRect.Top, priceRect.Bottom);
                            // The range rectangle is clamped to the plot, and floored at one pixel
                            // tall.
                            context.DrawRectangle(HighLowBrush, null, new Rect(cx - halfWidth / 2d, top, halfWidth, Math.Max(1d, bottom - top)));
                            break;
                        }

                        case ChartBarStyle.Columns:
                        {
                            // Columns rise from the plot's floor to the close, clamped so the
                            // height is never negative.
                            var topRaw = Math.Clamp(y(bar.Close), priceRect.Top, priceRect.Bottom);
                            context.DrawRectangle(up ? UpColumnBrush : DownColumnBrush, null,
                                new Rect(cx - halfWidth / 2d, topRaw, halfWidth, Math.Max(1d, priceRect.Bottom - topRaw)));
                            break;
                        }

                        default:
                        {
                            // Any other style draws as a plain candle body.
                            var top = y(Math.Max(bar.Open, bar.Close));
                            var bottom = y(Math.Min(bar.Open, bar.Close));
                            var bodyWidth = Math.Max(1d, view.BarSpacing * 0.85);
                            context.DrawRectangle(bar.Close >= bar.Open ? UpBrush : DownBrush, null,
                                new Rect(cx - bodyWidth / 2d, top, bodyWidth, Math.Max(1d, bottom - top)));
                            break;
                        }
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// Draws the close joined as one polyline, filled down to the price area's
    /// floor (<see cref="ChartBarStyle.Area"/>) or split at the first visible
    /// close into a green region above and a red one below
    /// (<see cref="ChartBarStyle.Baseline"/>).
    /// </summary>
    void DrawCloseLine(DrawingContext context, IReadOnlyList<BarDto>? bars, Viewport view, Func<double, double> y, Rect priceRect)
    {
        // An empty viewport returns before points[0] is read below.
        if (view.Start >= view.End)
            return;

        // One bar either side keeps the polyline running out to the plot's edges.
        var extendedStart = Math.Max(view.First, view.Start - 1);
        // The extension stays inside both the series and view.First.
        var extendedEnd = Math.Min(bars!.Count, view.End + 1);
        var steps = BarStyle == ChartBarStyle.StepLine;

        // Step mode adds one extra point per gap, so the capacity is doubled.
        var points = new List<Point>((extendedEnd - extendedStart) * (steps ? 2 : 1));
        for (var index = extendedStart; index < extendedEnd; index++)
        {
            var point = new Point(view.X(index), y(bars[index].Close));
            // A horizontal-then-vertical pair per gap holds each close until the
            // next bar, so the polyline stays one connected stroke.
            if (steps && points.Count > 0)
                points.Add(new Point(point.X, points[^1].Y));

            points.Add(point);
        }

        // A StreamGeometry builds the whole polyline for a single draw call.
        var geometry = new StreamGeometry();
        using (var stream = geometry.Open())
        {
            stream.BeginFigure(points[0], isFilled: false);
            foreach (var point in points.Skip(1))
                stream.LineTo(point);
            stream.EndFigure(isClosed: false);
        }

        switch (BarStyle)
        {
            case ChartBarStyle.Area:
            case ChartBarStyle.Baseline:
            {
                // The baseline is the first visible bar's close, clamped into the plot, so it
                // moves as the chart scrolls.
                var floor = BarStyle == ChartBarStyle.Area
                    ? priceRect.Bottom
                    : Math.Clamp(y(bars[view.Start].Close), priceRect.Top, priceRect.Bottom);
                var fill = new StreamGeometry();
                using (var stream = fill.Open())
                {
                    stream.BeginFigure(new Point(points[0].X, floor), isFilled: true);
                    foreach (var point in points)
                        stream.LineTo(point);

                    stream.LineTo(new Point(points[^1].X, floor));
                    stream.EndFigure(isClosed: true);
                }

                if (BarStyle == ChartBarStyle.Area)
                {
                    context.DrawGeometry(AreaBrush, null, fill);
                    context.DrawGeometry(null, LinePen, geometry);
                    break;
                }

                // The same fill and line are drawn twice, each clipped to one side of the
                // baseline, which colours them by whether they sit above or below it.
                var upRect = new Rect(priceRect.X, priceRect.Y, priceRect.Width, floor - priceRect.Y);
                using (context.PushClip(upRect))
                {
                    context.DrawGeometry(BaselineUpFill, null, fill);
                    context.DrawGeometry(null, BaselineUpPen, geometry);
                }

                var downRect = new Rect(priceRect.X, floor, priceRect.Width, priceRect.Bottom - floor);
                using (context.PushClip(downRect))
                {
                    context.DrawGeometry(BaselineDownFill, null, fill);
                    context.DrawGeometry(null, BaselineDownPen, geometry);
                }

                var baseline = Math.Round(floor) + 0.5;
                context.DrawLine(BaselinePen, new Point(priceRect.X, baseline), new Point(priceRect.Right, baseline));
                break;
            }

            default:
                context.DrawGeometry(null, LinePen, geometry);
                // Each close is marked only where the spacing leaves room for it.
                if (BarStyle != ChartBarStyle.LineWithMarkers || view.BarSpacing < 4d)
                    return;

                // Capped at 3, and a quarter of the spacing at a tighter zoom.
                var diameter = Math.Min(3d, view.BarSpacing / 4d);
                for (var index = view.Start; index < view.End; index++)
                    context.DrawEllipse(LineBrush, null, new Point(view.X(index), y(bars[index].Close)), diameter, diameter);

                break;
        }
    }

    /// <summary>
    /// Draws <see cref="ChartBarStyle.Kagi"/>: a vertical line per bar from its
    /// open to its close, switching thickness at the bar's reversal price, and
    /// joined to the next bar by a horizontal line at the close.
    /// </summary>
    void DrawKagi(
        DrawingContext context,
        IReadOnlyList<BarDto>? bars,
        Viewport view,
        Func<double, double> y)
    {
        // The thickness per bar is recomputed only when the bars change.
        if (_kagiFor != bars)
        {
            // The cache is keyed on the list reference, so changing the contents of the same list
            // in place leaves the thicknesses stale.
            _kagiFor = bars;
            _kagiThickness = KagiHelpers.GetThickness(bars);
        }

        // Same extension as the close line: the joining line into the next bar
        // stays drawn when that bar is half off the plot.
        var extendedStart = Math.Max(view.First, view.Start - 1);
        var extendedEnd = Math.Min(bars!.Count, view.End + 1);

        for (var index = extendedStart; index < extendedEnd; index++)
        {
            var bar = bars[index];
            var cx = Math.Round(view.X(index)) + 0.5;
            // The cached list is indexed by the same bar index, so it must match the bars one to
            // one.
            var (isThick, reversalPrice) = _kagiThickness![index];

            // A bar that crosses its reversal price changes thickness at that price, and the
            // joining line keeps the new thickness.
            if (reversalPrice is double reversal)
            {
                context.DrawLine(isThick ? KagiThickPen : KagiThinPen, new Point(cx, y(bar.Open)), new Point(cx, y(reversal)));
                isThick = !isThick;
                context.DrawLine(isThick ? KagiThickPen : KagiThinPen, new Point(cx, y(reversal)), new Point(cx, y(bar.Close)));
            }
            else
            {
                context.DrawLine(isThick ? KagiThickPen : KagiThinPen, new Point(cx, y(bar.Open)), new Point(cx, y(bar.Close)));
            }

            // The horizontal at the close level joining into the next bar's line.
            if (index + 1 < bars.Count)
            {
                var nextX = Math.Round(view.X(index + 1)) + 0.5;
                var closeY = Math.Round(y(bar.Close)) + 0.5;
                context.DrawLine(isThick ? KagiThickPen : KagiThinPen, new Point(cx, closeY), new Point(nextX, closeY));
            }
        }
    }

    /// <summary>
    /// Draws <see cref="ChartBarStyle.PointAndFigure"/>: a column of X boxes
    /// for up bars and O boxes for down bars, stacked from the bar's low.
    /// </summary>
    void DrawPointAndFigure(
        DrawingContext context,
        IReadOnlyList<BarDto>? bars,
        Viewport view,
        Func<double, double> y)
    {
        for (var index = view.Start; index < view.End; index++)
        {
            var bar = bars![index];
            var cx = view.X(index);
            var up = PointAndFigureHelpers.IsUp(bar);
            // A box size of zero or below draws one box per bar.
            var boxCount = BoxSize is > 0d and var d ? PointAndFigureHelpers.GetBoxCount(bar, d) : 1;
            var boxHeight = (bar.High - bar.Low) / boxCount;
            // The on-screen height of one box, used to decide whether the glyphs would still be
            // readable.
            var boxPixels = Math.Abs(y(bar.Low) - y(bar.Low + boxHeight));

            // Boxes too small to read collapse to one filled column over the bar's range.
            var size = Math.Min(view.BarSpacing * 0.8, boxPixels * 0.9);
            var pen = up ? UpPen : DownPen;
            // Under 4 pixels an X or O would be unreadable, so the column is filled instead.
            if (size < 4d)
            {
                var top = y(bar.High);
                var columnWidth = Math.Max(1d, view.BarSpacing * 0.8);
                context.DrawRectangle(up ? UpColumnBrush : DownColumnBrush, pen,
                    new Rect(cx - columnWidth / 2d, top, columnWidth, Math.Max(1d, y(bar.Low) - top)));
                continue;
            }

            var half = size / 2d;
            for (var i = 0; i < boxCount; i++)
            {
                // Boxes are centred within their slice and stacked upward from the low.
                var centerY = y(bar.Low + (i + 0.5) * boxHeight);
                if (up)
                {
                    context.DrawLine(pen, new Point(cx - half, centerY - half), new Point(cx + half, centerY + half));
                    context.DrawLine(pen, new Point(cx - half, centerY + half), new Point(cx + half, centerY - half));
                }
                else
                {
                    context.DrawEllipse(null, pen, new Point(cx, centerY), half, half);
                }
            }
        }
    }

    public bool IsCrosshairMode
    {
        get => GetValue(IsCrosshairModeProperty);
        set => SetValue(IsCrosshairModeProperty, value);
    }

    /// <summary>
    /// True while a completed ruler measurement is on the chart.
    /// </summary>
    public bool HasRuler => _rulerTo is not null;

    /// <summary>
    /// The ruler only starts in crosshair mode, when no alert or drawing tool is taking the pointer
    /// and drawings can be mapped to the chart.
    /// </summary>
    bool IsRulerArmed => IsCrosshairMode
        && !IsPlacingAlert
        && !IsDrawingToolArmed
        && CanMapDrawings;

    /// <summary>
    /// Removes the ruler measurement, finished or in progress.
    /// </summary>
    /// <returns>True when there was a measurement to remove.</returns>
    public bool ClearRuler()
    {
        // _rulerTo is not checked, because it is only ever set while _rulerFrom is set.
        var changed = _rulerFrom is not null || _rulerPressAt is not null;
        _rulerFrom = null;
        _rulerTo = null;
        _rulerPressAt = null;
        if (changed)
            InvalidateVisual();

        return changed;
    }

    void OnCrosshairPropertyChanged(AvaloniaPropertyChangedEventArgs change)
    {
        if (change.Property != IsCrosshairModeProperty)
            return;

        // Leaving crosshair mode removes any ruler, so none is left behind when it can no longer
        // be edited.
        if (!IsCrosshairMode)
            ClearRuler();

        UpdateHandleHover(_pointer);
    }

    ChartDrawingPointDto ToRulerPoint(Point position)
    {
        // Assumes the price pane has been laid out; the null-forgiving operator throws if it has
        // not.
        var price = _pricePane!.Value;
        // Rounds to the nearest bar index, so the ruler snaps to bar centres.
        var barIndex = Math.Floor(GetPositionAt(position.X) + 0.5);

        return new ChartDrawingPointDto
        {
            Time = ChartDrawingHelpers.GetTimeAt(Bars, barIndex, BarLength),
            Price = price.Value(Math.Clamp(position.Y, price.Rect.Top, price.Rect.Bottom))
        };
    }

    bool OnRulerPressed(PointerPressedEventArgs e, Point position)
    {
        if (!IsRulerArmed
            || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed
            || !IsOnPriceChart(position))
            return false;

        e.Handled = true;
        // Each new press drops any earlier measurement, including on a double click.
        ClearRuler();

        // A double click resets the view instead of starting a measurement.
        if (e.ClickCount == 2)
        {
            ResetView();
            return true;
        }

        _rulerPressAt = position;
        _rulerFrom = ToRulerPoint(position);
        // Capturing the pointer keeps move and release events coming when the drag leaves the
        // control.
        e.Pointer.Capture(this);
        return true;
    }

    void DragRuler(Point position)
    {
        if (_rulerPressAt is not Point press || !CanMapDrawings)
            return;

        // Until the pointer has moved a few pixels, the press is still only a click.
        if (_rulerTo is null && Math.Abs(position.X - press.X) < 4d
            && Math.Abs(position.Y - press.Y) < 4d)
            return;

        _rulerTo = ToRulerPoint(position);
    }

    void OnRulerReleased()
    {
        if (_rulerPressAt is null)
            return;

        // Clearing the press point stops any further drag updates; a finished measurement keeps
        // both points.
        _rulerPressAt = null;

        // A plain click yields no measurement.
        if (_rulerTo is null)
            _rulerFrom = null;
    }

    void DrawRuler(DrawingContext context, Rect priceRect, int decimals)
    {
        if (_rulerFrom is not { } from || _rulerTo is not { } to || !CanMapDrawings)
            return;

        var measure = ChartCrosshairHelpers.Measure(Bars, BarLength, from.Time, from.Price, to.Time, to.Price);
        var p = ToScreen(from);
        var q = ToScreen(to);
        var increase = measure.IsUp;
        using (context.PushClip(priceRect))
        {
            context.DrawRectangle(increase ? RulerUpFill : RulerDownFill, null, Box(p, q));
            var pen = increase ? RulerUpPen : RulerDownPen;
            context.DrawLine(pen, new Point(p.X, p.Y), new Point(q.X, q.Y));

            // The arrowhead is left off when the ruler is shorter than the arrow itself, about 8
            // pixels measured as |dx|+|dy|.
            if (Math.Abs(q.X - p.X) + Math.Abs(q.Y - p.Y) > 8d)
            {
                var (arrow1, arrow2) = ChartDrawingHelpers.GetArrowHead(p, q, 8d);
                context.DrawLine(pen, new Point(q.X, q.Y), new Point(arrow1.X, arrow1.Y));
                context.DrawLine(pen, new Point(q.X, q.Y), new Point(arrow2.X, arrow2.Y));
            }
        }

        var label = Text(ChartCrosshairHelpers.GetLabel(measure, decimals, CultureInfo.CurrentCulture), 11d, LabelBrush);
        var width = label.Width + 10d;
        var height = label.Height + 6d;
        // The chip sits above a rising measurement and below a falling one, 4 pixels clear of it.
        var top = increase ? Math.Min(p.Y, q.Y) - height - 4d : Math.Max(p.Y, q.Y) + 4d;
        var chip = new Rect(
            Math.Clamp((p.X + q.X) / 2d - width / 2d, priceRect.Left, Math.Max(priceRect.Left, priceRect.Right - width)),
            Math.Clamp(top, priceRect.Top, Math.Max(priceRect.Top, priceRect.Bottom - height)),
            width,
            height);
        context.DrawRectangle(increase ? RulerUpBrush : RulerDownBrush, null, chip, 3d, 3d);
        context.DrawText(label, new Point(chip.X + 5d, chip.Y + 3d));
    }

    /// <summary>
    /// Draws the crosshair: a vertical line at the snapped bar and a horizontal
    /// line at the cursor, the value under the cursor labelled on the axis of
    /// the pane it is in, and the bar's time labelled in a chip below the plot.
    /// </summary>
    void DrawCrosshairMode(
        DrawingContext context,
        Point p,
        Rect plot,
        Rect priceRect,
        ChartPane price,
        List<(ChartPane Pane, IndicatorResultDto Result)> panes,
        int decimals,
        IReadOnlyList<BarDto>? bars,
        double rightEdge)
    {
        // X snaps to a bar centre while Y follows the cursor exactly.
        var x = Math.Round(ChartCrosshairHelpers.GetSnappedX(p.X, rightEdge, plot.Right, _barSpacing)) + 0.5;
        var y = Math.Round(p.Y) + 0.5;

        // The snapped X can fall outside the plot near the edges, so the vertical line is skipped
        // there.
        if (x >= plot.X && x <= plot.Right)
            context.DrawLine(CrosshairModePen, new Point(x, plot.Y), new Point(x, plot.Bottom));

        context.DrawLine(CrosshairModePen, new Point(plot.X, y), new Point(plot.Right, y));

        // A point in the price pane is labelled with a price; anything lower is looked up among
        // the indicator panes, and a gap between panes gets no label.
        if (p.Y <= priceRect.Bottom)
        {
            DrawAxisLabel(context, plot.Right, p.Y, price.Value(p.Y), decimals, CrosshairLabelBrush);
        }
        else
        {
            foreach (var (indicatorPane, result) in panes)
            {
                if (!indicatorPane.Contains(p.Y))
                    continue;

                DrawAxisLabel(context, plot.Right, p.Y, indicatorPane.Value(p.Y), GetDecimals(result, indicatorPane), CrosshairLabelBrush);
                break;
            }
        }

        var barIndex = ChartViewportHelpers.GetBarIndexAt(p.X, rightEdge, plot.Right, _barSpacing);
        // Past either end of the series the time is worked out from the bar length, so the label
        // keeps counting in empty space.
        var time = ToShown(barIndex >= 0 && barIndex < bars!.Count
            ? bars[barIndex].Time
            : ChartDrawingHelpers.GetTimeAt(bars, barIndex, BarLength));
        var label = Text(
            ChartCrosshairHelpers.FormatTime(time, IsIntraday, withSeconds: Timeframe.IsSubMinute()),
            fontSize: 11d,
            brush: LabelBrush);
        var width = label.Width + 12d;
        var chip = new Rect(
            Math.Clamp(x - width / 2d, plot.X, Math.Max(plot.X, plot.Right - width)),
            plot.Bottom + 1d,
            width,
            20d);
        context.DrawRectangle(CrosshairLabelBrush, null, chip, 0d, 0d);
        context.DrawText(label, new Point(chip.X + 6d, chip.Y + (chip.Height - label.Height) / 2d));
    }
}
