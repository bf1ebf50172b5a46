/*
 * Renders the Fibonacci extension, price range and date range drawings and the economic event
 * markers, and turns pointer input into new or edited chart drawings. A press starts one of three
 * kinds of work: a brush stroke in _stroke, placed points in _newPoints (with _newPressAt marking
 * a possible drag), or a move or resize of an existing drawing in _edit. Pointer moves grow the
 * stroke or update the edit's Current points. Release ends that work, raising DrawingCreated
 * through FinishDrawing or DrawingEdited. Economic event tags are recorded into _economicEventTags
 * while they are drawn, and HitEconomicEventTip reads the tags from the most recent draw.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Chart;

public partial class CandlestickChart : Control
{
    /// <summary>
    /// Draws guides from a to b to c, then the levels across the horizontal span the helper works
    /// out. It reads points[0] to points[2], so the drawing needs at least three points.
    /// </summary>
    private void DrawFibExtension(DrawingContext context, IReadOnlyList<ChartDrawingPointDto> points, (double X, double Y) a, (double X, double Y) b, (double X, double Y) c, DrawingPaint paint, IReadOnlyList<ChartDrawingFibLevelDto> levels)
    {
        context.DrawLine(paint.Guide, new Point(a.X, a.Y), new Point(b.X, b.Y));
        context.DrawLine(paint.Guide, new Point(b.X, b.Y), new Point(c.X, c.Y));

        var span = ChartDrawingHelpers.GetFibExtensionSpan(a, b, c);
        // One helper formula is applied twice: to screen Y values to place each level line, and to
        // the stored prices to print each level's price in its label.
        DrawFibLevels(context, paint, levels, level => ChartDrawingHelpers.GetFibExtensionPrice(a.Y, b.Y, c.Y, level), level => ChartDrawingHelpers.GetFibExtensionPrice(points[0].Price, points[1].Price, points[2].Price, level), span.From, span.To);
    }

    /// <summary>
    /// Each visible level gets a line and a label, and a faint band reaching to the next level in
    /// the list. Bands therefore depend on the order VisibleLevels returns.
    /// </summary>
    private void DrawFibLevels(DrawingContext context, DrawingPaint paint, IReadOnlyList<ChartDrawingFibLevelDto> all, Func<double, double> y, Func<double, double> price, double left, double right)
    {
        var levels = VisibleLevels(all);
        for (var index = 0; index < levels.Count; index++)
        {
            // A blank or unparseable custom colour falls back to the drawing's own brush.
            ImmutableSolidColorBrush lineBrush = string.IsNullOrWhiteSpace(levels[index].Color) || !Color.TryParse(levels[index].Color, out var custom) ? paint.Brush : new ImmutableSolidColorBrush(custom);
            var level = levels[index].Value;
            var top = y(level);
            // The last level has no next level, so it gets a line but no band.
            if (index + 1 < levels.Count)
            {
                var bottom = y(levels[index + 1].Value);
                // Min and Abs keep the rectangle's height positive whichever way the levels run:
                // top 120 and bottom 80 give a band at y 80 that is 40 tall.
                context.DrawRectangle(new ImmutableSolidColorBrush(lineBrush.Color, .08), null, new Rect(left, Math.Min(top, bottom), right - left, Math.Abs(bottom - top)));
            }

            // Rounding and adding a half pixel centres a one-pixel line on a pixel row, so 100.3
            // becomes 100.5 and the line stays crisp.
            var lineY = Math.Round(top) + .5;
            context.DrawLine(new ImmutablePen(lineBrush, paint.Width, paint.Dash), new Point(left, lineY), new Point(right, lineY));
            // The label shows the level with up to three decimals and its price with
            // _priceDecimals decimals, e.g. "0.618 (1,234.50)" when _priceDecimals is 2.
            var text = Text(level.ToString("0.###", CultureInfo.CurrentCulture) + " (" + price(level).ToString("N" + _priceDecimals, CultureInfo.CurrentCulture) + ")", 10, lineBrush);
            // The label's x is clamped to the plot's left edge, so it stays visible when the line
            // starts off to the left. It sits just above the line.
            context.DrawText(text, new((Math.Max(left, _plot.Left) + 2), lineY - text.Height));
        }
    }

    private void DrawPriceRange(DrawingContext context, IReadOnlyList<ChartDrawingPointDto> points, (double X, double Y) a, (double X, double Y) b, int decimals, DrawingPaint paint)
    {
        // The range counts as up when the second price is at or above the first. That choice sets
        // the fill, the arrow colour and the side the label hangs from.
        var up = points[1].Price >= points[0].Price;
        context.DrawRectangle(up ? MeasureUpFill : MeasureDownFill, null, Box(a, b));
        var centreX = (a.X + b.X) / 2;
        var pen = new ImmutablePen(up ? UpBrush : DownBrush, paint.Width, paint.Dash);
        context.DrawLine(pen, new Point(centreX, a.Y), new Point(centreX, b.Y));
        // The arrowhead's two strokes end at b, the second point, and are 8 pixels long.
        var head = ChartDrawingHelpers.GetArrowHead((centreX, a.Y), (centreX, b.Y), 8);
        context.DrawLine(pen, new Point(centreX, b.Y), new Point(head.Item1.X, head.Item1.Y));
        context.DrawLine(pen, new Point(centreX, b.Y), new Point(head.Item2.X, head.Item2.Y));
        // An up range labels its upper screen edge (smaller Y) from above. A down range labels its
        // lower edge from below.
        DrawMeasureLabel(context, ChartDrawingHelpers.GetPriceRangeLabel(points[0].Price, points[1].Price, decimals), centreX, up ? Math.Min(a.Y, b.Y) : Math.Max(a.Y, b.Y), up, up ? UpBrush : DownBrush);
    }

    private void DrawDateRange(DrawingContext context, IReadOnlyList<ChartDrawingPointDto> points, (double X, double Y) a, (double X, double Y) b, DrawingPaint paint)
    {
        context.DrawRectangle(paint.Fill, null, Box(a, b));
        // The arrow runs horizontally through the box's vertical middle, from a to b.
        var centreY = (a.Y + b.Y) / 2;
        context.DrawLine(paint.Pen, new Point(a.X, centreY), new Point(b.X, centreY));
        var head = ChartDrawingHelpers.GetArrowHead((a.X, centreY), (b.X, centreY), 8);
        context.DrawLine(paint.Anchor, new Point(b.X, centreY), new Point(head.Item1.X, head.Item1.Y));
        context.DrawLine(paint.Anchor, new Point(b.X, centreY), new Point(head.Item2.X, head.Item2.Y));
        // The label hangs below the box's lower edge. It is built from both bar positions under
        // the x coordinates and both stored times.
        DrawMeasureLabel(context, ChartDrawingHelpers.GetDateRangeLabel(GetPositionAt(a.X), GetPositionAt(b.X), points[0].Time, points[1].Time), (a.X + b.X) / 2, Math.Max(a.Y, b.Y), false, paint.Brush);
    }

    /// <summary>Draw a text bubble hanging off one edge of a range, at its horizontal centre.</summary>
    private static void DrawMeasureLabel(DrawingContext context, string text, double centreX, double edgeY, bool above, IBrush brush)
    {
        // The bubble pads the text by 5 pixels on each side and 2 above and below, and keeps a
        // 4-pixel gap from the edge. A 60 by 14 label gives a 70 by 18 box whose top is edgeY - 22
        // when above.
        var label = Text(text, 11, LabelBrush);
        var width = label.Width + 10;
        var height = label.Height + 4;
        var box = new Rect(centreX - width / 2, above ? edgeY - height - 4 : edgeY + 4, width, height);
        context.DrawRectangle(brush, null, box, 3, 3);
        context.DrawText(label, new Point(box.X + 5, box.Y + 2));
    }

    /// <summary>Create a drawing: clicks place points — a path is traced by dragging; once enough points are placed the drawing is finished.</summary>
    private bool OnDrawingToolPressed(PointerPressedEventArgs e, Point position)
    {
        // A false result means the press was not used here: no armed tool, drawings cannot be
        // mapped, or the left button is not down.
        if (!IsDrawingToolArmed || DrawingTool is not { } kind || !CanMapDrawings)
            return false;

        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        // Once a left press reaches an armed tool it is consumed, even when it ends up placing
        // nothing.
        e.Handled = true;

        // A first click outside the price chart places nothing — drawings start on the price chart.
        if (_newPoints.Count == 0 && !IsOnPriceChart(position))
            return true;

        // A brush stroke only records screen points now. Capturing the pointer keeps moves and the
        // release coming here, and the stroke becomes chart points on release.
        if (kind == ChartDrawingKind.Brush)
        {
            _stroke = [(position.X, position.Y)];
            e.Pointer.Capture(this);
            return true;
        }

        _newPoints.Add(ToChartPoint(position, ChartDrawingHelpers.SnapsToBars(kind)));
        // Math.Max(1, …) makes a kind that reports zero points finish on one click. A two-point
        // kind adds its first point here and waits for a drag-release or a second click.
        if (_newPoints.Count >= Math.Max(1, ChartDrawingHelpers.GetPointCount(kind)))
        {
            FinishDrawing(kind);
            return true;
        }

        // The press position lets the release tell a drag, which supplies the second point, from a
        // plain click.
        _newPressAt = position;
        e.Pointer.Capture(this);
        InvalidateVisual();
        return true;
    }

    /// <summary>Select a drawing, and give it a manipulator when dragged — an endpoint or guide resizes it, the body moves it.</summary>
    private bool OnDrawingPressed(PointerPressedEventArgs e, Point position)
    {
        // Selection only happens in drawing mode with no tool armed, so it never competes with
        // placing a new drawing.
        if (!IsDrawingMode || DrawingTool is not null)
            return false;

        if (!CanEditDrawings || !CanMapDrawings || !e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return false;

        // A miss clears the selection and returns false, so the press can still reach other
        // handlers.
        if (HitDrawing(position) is not var (hit, anchor))
        {
            SelectedDrawingId = null;
            return false;
        }

        SelectedDrawingId = hit.Drawing.Id;
        // A locked drawing can be selected but never gets an edit.
        if (hit.Drawing.IsLocked)
        {
            InvalidateVisual();
            return true;
        }

        // A double click on a text drawing asks for its text to be edited instead of starting a
        // drag.
        if (e.ClickCount == 2 && hit.Drawing.Kind == ChartDrawingKind.Text)
        {
            DrawingTextEditRequested?.Invoke(hit.Drawing.Id);
            return true;
        }

        var pane = _pricePane!.Value;
        // Original holds each point as a bar position and price at the time of the press. Body
        // moves are computed from it and from StartPosition and StartPrice, so every move is
        // measured from the press.
        _edit = new()
        {
            Drawing = hit.Drawing,
            Anchor = anchor,
            PressedAt = position,
            StartPosition = GetPositionAt(position.X),
            StartPrice = pane.Value(position.Y),
            Original = hit.Drawing.Points.Select(x => (BarPosition: ChartDrawingHelpers.GetBarPosition(Bars, x.Time, BarLength), x.Price)).ToArray(),
            Current = [.. hit.Drawing.Points],
        };

        e.Pointer.Capture(this);
        InvalidateVisual();
        return true;
    }

    /// <summary>Find the drawing at a point, with its manipulator's anchor (<c>-1</c> for the body) — the selected drawing's anchors are tried first.</summary>
    private (DrawnDrawing Drawing, int Anchor)? HitDrawing(Point position)
    {
        var point = (position.X, position.Y);
        // Anchors of the selected drawing get one extra pixel of slop, 6 against 5, and are tried
        // before any body. This lets a handle win over overlapping drawings.
        const double slop = 5;

        if (SelectedDrawingId is not null && _drawn.FirstOrDefault(x => x.Drawing.Id == SelectedDrawingId) is { } selected)
        {
            var anchors = ChartDrawingHelpers.GetEditableAnchors(selected.Drawing.Kind, selected.Points.Length);
            // HitAnchor returns an index into the filtered anchor list, and anchors[index] maps it
            // back to a point index: with anchors [0, 2], a hit at 1 means point 2.
            var index = ChartDrawingHelpers.HitAnchor([.. anchors.Select(i => selected.Points[i])], point, slop + 1);
            if (index >= 0)
                return (selected, anchors[index]);
        }

        var price = _pricePane!.Value.Rect;
        var band = (Left: price.Left, Top: price.Top, Right: price.Right, Bottom: price.Bottom);
        // Vertical lines are tested against the whole plot, because they cross every pane. Other
        // shapes are tested against the price pane only.
        var canvas = (_plot.Left, _plot.Top, _plot.Right, _plot.Bottom);
        // Walking backwards tries the last-drawn drawing first, the one painted on top.
        for (var index = _drawn.Count - 1; index >= 0; index--)
        {
            var drawing = _drawn[index];
            // A text box hits on its bubble, which the renderer reports — any other drawing on its shape.
            var hit = drawing.TextBox is { } t
                ? t.Inflate(2).Contains(position)
                : ChartDrawingHelpers.HitTest(drawing.Drawing.Kind, drawing.Points, point, drawing.Drawing.Kind == ChartDrawingKind.VerticalLine ? canvas : band, slop, !ChartDrawingHelpers.IsFib(drawing.Drawing.Kind) ? null : [.. VisibleLevels(drawing.Drawing.FibLevels).Select(x => x.Value)]);
            if (hit)
                return (drawing, -1);
        }

        return null;
    }

    /// <summary>Track the new drawing or move the selected one.</summary>
    private void OnDrawingPointerMoved(Point position)
    {
        if (_stroke is { } stroke)
        {
            // Only record real movement, and cap the stroke's length.
            var last = stroke[^1];
            var dx = position.X - last.X;
            var dy = position.Y - last.Y;
            // dx² + dy² ≥ 4 keeps a point only after at least 2 pixels of travel. Once a stroke
            // holds 2000 points, further movement is dropped.
            if (dx * dx + dy * dy >= 4 && stroke.Count < 2000)
                stroke.Add((position.X, position.Y));

            return;
        }

        if (_edit is not { } edit || !CanMapDrawings)
            return;

        // A plain click leaves the drawing where it is — it only moves once the cursor has gone somewhere.
        if (!edit.Moved && Math.Abs(position.X - edit.PressedAt.X) < 4 && Math.Abs(position.Y - edit.PressedAt.Y) < 4)
            return;

        // Once set, Moved stays true, so later small movements back toward the press point still
        // update the drawing.
        edit.Moved = true;
        var snaps = ChartDrawingHelpers.SnapsToBars(edit.Drawing.Kind);

        // One endpoint moves.
        if (edit.Anchor >= 0)
        {
            // A new list replaces Current rather than changing it in place. The list from the
            // previous move is left untouched.
            var next = new List<ChartDrawingPointDto>(edit.Current);
            next[edit.Anchor] = ToChartPoint(position, snaps);
            edit.Current = next;
            return;
        }

        // The whole drawing moves, all its points together — a snap only ever shifts a whole number of bars.
        var pane = _pricePane!.Value;
        // The shift is in bar positions from the press. For snapping kinds it is rounded, so 2.6
        // bars becomes 3 and every point lands on a bar.
        var shift = GetPositionAt(position.X) - edit.StartPosition;
        if (snaps)
            shift = Math.Round(shift);

        // Clamping Y to the pane stops a cursor beyond the pane from producing a price shift past
        // the pane's range.
        var priceShift = pane.Value(Math.Clamp(position.Y, pane.Rect.Top, pane.Rect.Bottom)) - edit.StartPrice;
        // Points are rebuilt from Original every time, so repeated moves never pile up rounding
        // errors.
        edit.Current = [.. edit.Original.Select(x => new ChartDrawingPointDto { Time = ChartDrawingHelpers.GetTimeAt(Bars, x.BarPosition + shift, BarLength), Price = x.Price + priceShift,})];
    }

    /// <summary>Finish a path drawing, or keep a drawing's new anchors — saving once.</summary>
    private void OnDrawingReleased(Point position)
    {
        if (_stroke is { } stroke)
        {
            _stroke = null;
            // If the tool was cleared or mapping became impossible during the stroke, the stroke
            // is dropped.
            if (DrawingTool is { } kind && CanMapDrawings)
            {
                // The stroke is simplified with a 2-pixel tolerance. Fewer than two remaining
                // points create nothing. Path points are never snapped to bars.
                var points = ChartDrawingHelpers.SimplifyStroke(stroke, 2);
                if (points.Count >= 2)
                {
                    _newPoints.AddRange(points.Select(x => ToChartPoint(new Point(x.X, x.Y), false)));
                    FinishDrawing(kind);
                }
            }

            return;
        }

        if (_newPressAt is { } pressed)
        {
            _newPressAt = null;
            // A drag adds the second point only when exactly one is placed and the release moved
            // at least 4 pixels on either axis. A press at (100, 50) and release at (103, 80) adds
            // it. A release at (102, 52) leaves the drawing waiting for another click.
            if (DrawingTool is { } kind && CanMapDrawings && _newPoints.Count == 1 && (Math.Abs(position.X - pressed.X) >= 4 || Math.Abs(position.Y - pressed.Y) >= 4))
            {
                _newPoints.Add(ToChartPoint(position, ChartDrawingHelpers.SnapsToBars(kind)));
                // Kinds needing more than two points stay open here for further clicks.
                if (_newPoints.Count >= ChartDrawingHelpers.GetPointCount(kind))
                    FinishDrawing(kind);
            }

            return;
        }

        if (_edit is not { } edited)
            return;

        _edit = null;
        // A plain click only selects, and only an actual move is reported as an edit.
        if (edited.Moved)
            DrawingEdited?.Invoke(edited.Drawing.Id, edited.Current);
    }

    /// <summary>Turn the placed points into the new drawing, and let go of it.</summary>
    private void FinishDrawing(ChartDrawingKind kind)
    {
        // The points are copied before the input state is reset, so the event gets its own list,
        // separate from _newPoints.
        var points = _newPoints.ToList();
        ResetDrawingInput();
        DrawingCreated?.Invoke(kind, points);
    }

    /// <summary>The cursor for a pointer position, while drawings are on — a placing cursor while drawing, a hand over a drawing to select, a four-way arrow over one to move; <c>null</c> otherwise.</summary>
    private Cursor? GetDrawingCursor(Point? position)
    {
        if (!IsDrawingMode)
            return null;

        // During a move, the move cursor shows wherever the pointer is.
        if (_edit is { Moved: true })
            return MoveCursor;

        if (position is not { } point)
            return null;

        if (DrawingTool is not null)
            return _newPoints.Count > 0 || _stroke is not null || IsOnPriceChart(point) ? PlaceCursor : null;

        if (!CanEditDrawings || _dragStart is not null || !CanMapDrawings || HitDrawing(point) is not var (drawing, anchor))
            return null;

        // A drawing's body, or any part of a locked drawing, shows the hand. An anchor of an
        // unlocked drawing shows the move cursor.
        return anchor < 0 || drawing.Drawing.IsLocked ? HandCursor : MoveCursor;
    }
    public IReadOnlyList<ChartEconomicEventDto> EconomicEvents
    {
        get => GetValue(EconomicEventsProperty);
        set => SetValue(EconomicEventsProperty, value);
    }

    private List<(double X, ChartEconomicEventDto Item)> GetEconomicEventsInView(Rect plot, IReadOnlyList<BarDto> bars, double rightEdge)
    {
        var result = new List<(double X, ChartEconomicEventDto Item)>();
        var economicEvents = EconomicEvents;
        // Events appear only on intraday charts, and an empty or null list yields no markers.
        if (!IsIntraday || economicEvents is null or { Count: 0 })
            return result;

        foreach (var item in economicEvents)
        {
            // Each event's time is turned into a bar position, then into an x coordinate that is
            // rounded and offset half a pixel. Events outside the plot's horizontal bounds are
            // skipped.
            var x = Math.Round(ChartViewportHelpers.GetPositionX(ChartMarkerHelpers.GetPosition(bars, item.Time, BarLength), rightEdge, plot.Right, _barSpacing)) + .5;
            if (x >= plot.X && x <= plot.Right)
                result.Add((x, item));
        }

        return result;
    }

    private void DrawEconomicEventLines(DrawingContext context, Rect plot, IReadOnlyList<BarDto> bars, double rightEdge)
    {
        foreach (var (x, item) in GetEconomicEventsInView(plot, bars, rightEdge))
            context.DrawLine(item.IsTimeUncertain ? UncertainEconomicEventPen : EconomicEventPen, new Point(x, plot.Y), new Point(x, plot.Bottom));
    }

    private void DrawEconomicEventTags(DrawingContext context, Rect plot, IReadOnlyList<BarDto> bars, double rightEdge)
    {
        // Tags are rebuilt on every draw, so tooltip hits always match the most recent frame.
        _economicEventTags.Clear();
        foreach (var (x, item) in GetEconomicEventsInView(plot, bars, rightEdge))
        {
            var time = FormatEconomicEventTime(item);
            var text = Text(item.Label + " " + time, 11, Background);
            var width = text.Width + 8;
            var height = text.Height + 4;
            // A tag that would overflow the plot's right edge is flipped to the left of its line.
            var left = x + width <= plot.Right ? x : x - width;
            var tag = new Rect(left, plot.Y, width, height);
            
            // An overlapping tag moves down one tag height plus a pixel at a time. It stops when
            // it no longer overlaps or when another step would pass the plot's bottom, in which
            // case it stays overlapped.
            while (_economicEventTags.Any(t => t.Bounds.Intersects(tag)) && tag.Bottom + height <= plot.Bottom)
                tag = tag.Translate(new (0, height + 1));
            
            context.DrawRectangle(MarkerBrush, null, tag);
            context.DrawText(text, new Point(tag.X + 4, tag.Y + 2));
            
            // The tooltip starts with the time and label, and each detail follows on its own line.
            _economicEventTags.Add((tag, string.Join(Environment.NewLine, [time + " " + item.Label, ..item.Details])));
        }
    }

    private string FormatEconomicEventTime(ChartEconomicEventDto item)
    {
        // Times use the chart's TimeZone, or the local zone when none is set, in invariant 24-hour
        // HH:mm.
        var time = item.Time.ToZone(TimeZone ?? TimeZoneInfo.Local).ToString("HH:mm", CultureInfo.InvariantCulture);
        
        // An uncertain time is marked with a leading tilde, e.g. "~14:30".
        return item.IsTimeUncertain ? "~" + time : time;
    }

    private string? HitEconomicEventTip(Point? position)
    {
        if (position is not { } point)
            return null;

        // Tags are searched from last added to first, so where tags overlap the one drawn on top
        // supplies the tip.
        for (var index = _economicEventTags.Count - 1; index >= 0; index--)
            if (_economicEventTags[index].Bounds.Contains(point))
                return _economicEventTags[index].Text;

        return null;
    }

    public event Action<DateTimeOffset, DateTimeOffset>? VisibleBarsChanged;
}
