/*
 * Plots net liquidation over time as a filled area under a line, with each point placed by its
 * calendar day so that gaps in dates stay visible. Render rebuilds everything from Days and
 * CashMovements on each pass, and AffectsRender redraws the control when either property changes.
 * Pointer events store the position in _pointer and invalidate the visual. The next Render then
 * highlights the point nearest the pointer horizontally, or the last point when the pointer is
 * outside the plot.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.AccountPerformance;

public class EquityCurveChart : Control
{
#pragma warning disable AVP1002
    public static readonly StyledProperty<IReadOnlyList<AccountDaySnapshotDto>?> DaysProperty =
#pragma warning restore
        AvaloniaProperty.Register<EquityCurveChart, IReadOnlyList<AccountDaySnapshotDto>?>(nameof(Days));
#pragma warning disable AVP1002
    public static readonly StyledProperty<IReadOnlyList<CashMovementDto>?> CashMovementsProperty =
#pragma warning restore
        AvaloniaProperty.Register<EquityCurveChart, IReadOnlyList<CashMovementDto>?>(nameof(CashMovements));

    /// <summary>
    /// Last pointer position in control coordinates, or null after the pointer leaves; only Render
    /// reads it.
    /// </summary>
    private Point? _pointer;

    static EquityCurveChart()
    {
        AffectsRender<EquityCurveChart>(DaysProperty, CashMovementsProperty);
        ClipToBoundsProperty.OverrideDefaultValue<EquityCurveChart>(true);
    }

    public IReadOnlyList<AccountDaySnapshotDto>? Days
    {
        get => GetValue(DaysProperty);
        set => SetValue(DaysProperty, value);
    }

    public IReadOnlyList<CashMovementDto>? CashMovements
    {
        get => GetValue(CashMovementsProperty);
        set => SetValue(CashMovementsProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        context.DrawRectangle(ChartDrawing.Background, null, new Rect(size));
        // Days without NetLiquidation are skipped, and the value is converted to double for
        // drawing.
        var points = (Days ?? [])
            .Where(x => x.NetLiquidation.HasValue)
            .Select(x => (x.Date, value: (double)x.NetLiquidation!.Value))
            .ToList();
        if (points.Count == 0 || size.Width < 112 || size.Height < 60)
        {
            var empty = ChartDrawing.Text("No net liquidation recorded yet", 12, ChartDrawing.TextBrush);
            context.DrawText(empty, new Point((size.Width - empty.Width) / 2, (size.Height - empty.Height) / 2));
            return;
        }
        var plot = new Rect(8, 22, size.Width - 72 - 8, size.Height - 22 - 20);
        var low = points.Min(x => x.value);
        var high = points.Max(x => x.value);
        // The flatness test is relative to the value, 0.1% of high with a minimum of 1. For values
        // of 49,990 to 50,000 the gap of 10 is below 50, so 250 is added each side, giving 49,740
        // to 50,250.
        if (high - low < Math.Max(1, Math.Abs(high) * 0.001))
        {
            var pad = Math.Max(1, Math.Abs(high) * 0.005);
            high += pad;
            low -= pad;
        }
        // Unlike the daily bar chart, zero is not forced into the range, so the curve fills the
        // plot height.
        var padding = (high - low) * 0.08;
        low -= padding;
        high += padding;
        var first = points[0].Date.DayNumber;
        // X spreads points by days since the first point, with span at least 1; with a 30-day span
        // over 300 px, a point 15 days in sits at plot.X + 150.
        var span = Math.Max(1, points[^1].Date.DayNumber - first);
        // A single point has no span, so it is centred.
        double X(DateOnly date) => points.Count == 1 ? plot.Center.X : plot.X + (double)(date.DayNumber - first) / span * plot.Width;
        double Y(double value) => plot.Bottom - (value - low) / (high - low) * plot.Height;
        ChartDrawing.DrawValueGrid(context, plot, low, high, Y);
        // Picks about one label per 70 px and never more labels than points, spread evenly over
        // the indices including both ends; 10 points and 4 labels give indices 0, 3, 6 and 9.
        var labelCount = Math.Clamp((int)(plot.Width / 70), 1, points.Count);
        var lastLabelEnd = double.MinValue;
        for (var i = 0; i < labelCount; i++)
        {
            var point = points[labelCount == 1 ? points.Count - 1 : i * (points.Count - 1) / (labelCount - 1)];
            var label = ChartDrawing.Text(ChartDrawing.Date(point.Date), 11, ChartDrawing.TextBrush);
            var x = Math.Max(plot.X, Math.Min(X(point.Date) - label.Width / 2, plot.Right - label.Width));
            // Skips a label that would start within 8 px of the previous one, which can happen
            // when dates cluster together.
            if (x < lastLabelEnd + 8)
                continue;
            context.DrawText(label, new Point(x, plot.Bottom + 3));
            lastLabelEnd = x + label.Width;
        }
        // The area and the line need at least two points; the area polygon is closed down to the
        // plot bottom under the first and last points.
        if (points.Count > 1)
        {
            var area = new StreamGeometry();
            using (var g = area.Open())
            {
                g.BeginFigure(new Point(X(points[0].Date), plot.Bottom), true);
                foreach (var (date, value) in points)
                    g.LineTo(new Point(X(date), Y(value)), true);
                g.LineTo(new Point(X(points[^1].Date), plot.Bottom), true);
                g.EndFigure(true);
            }
            context.DrawGeometry(ChartDrawing.AreaBrush, null, area);
            var line = new StreamGeometry();
            using (var g = line.Open())
            {
                g.BeginFigure(new Point(X(points[0].Date), Y(points[0].value)), false);
                foreach (var (date, value) in points.Skip(1))
                    g.LineTo(new Point(X(date), Y(value)), true);
                g.EndFigure(false);
            }
            context.DrawGeometry(null, ChartDrawing.LinePen, line);
        }
        // Dots are drawn only for 60 points or fewer, where they stay distinguishable.
        if (points.Count <= 60)
            foreach (var (date, value) in points)
                context.DrawEllipse(ChartDrawing.LineBrush, null, new Point(X(date), Y(value)), 2.5, 2.5);
        var cashByPoint = AccountPerformanceHelpers.AssignCashMovements(points.Select(x => x.Date).ToList(), CashMovements ?? []);
        ChartDrawing.DrawCashMovementBadges(context, plot, cashByPoint, i => X(points[i].Date));
        var highlight = points.Count - 1;
        if (_pointer is { } pointer && plot.Contains(pointer))
        {
            // Highlights the point nearest the pointer's x; on ties MinBy keeps the earlier index.
            highlight = Enumerable.Range(0, points.Count).MinBy(i => Math.Abs(X(points[i].Date) - pointer.X));
            var guide = Math.Round(X(points[highlight].Date)) + 0.5;
            context.DrawLine(ChartDrawing.CrosshairPen, new Point(guide, plot.Y), new Point(guide, plot.Bottom));
            context.DrawEllipse(ChartDrawing.LabelBrush, null, new Point(guide, Y(points[highlight].value)), 3.5, 3.5);
        }
        var focused = points[highlight];
        // Unlike the bar chart, net liquidation is shown unsigned, and it is passed through
        // Sensitive.Apply.
        var heading = ChartDrawing.Text($"{focused.Date:ddd dd MMM yyyy}   Net liq {Sensitive.Apply(focused.value.ToString("#,0.00", System.Globalization.CultureInfo.CurrentCulture))}", 12, ChartDrawing.LabelBrush);
        context.DrawText(heading, new Point(8, 3));
        ChartDrawing.DrawCashMovementReadout(context, heading,
            cashByPoint.GetValueOrDefault(highlight));
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        _pointer = e.GetPosition(this);
        InvalidateVisual();
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _pointer = null;
        InvalidateVisual();
    }
}
