/*
 * Draws one bar per day that has a daily P&L, rising above or hanging below a zero line, with date
 * labels, cash-movement badges and a heading for one focused day. Render rebuilds the whole
 * picture from Days and CashMovements on each pass, and AffectsRender redraws the control when
 * either property changes. Pointer events store the position in _pointer and invalidate the
 * visual. The next Render then focuses the bar under the pointer, and falls back to the last day
 * when the pointer is outside the plot.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.AccountPerformance;

public class DailyPnlBarChart : Control
{
#pragma warning disable AVP1002
    public static readonly StyledProperty<IReadOnlyList<AccountDaySnapshotDto>?> DaysProperty =
#pragma warning restore
        AvaloniaProperty.Register<DailyPnlBarChart, IReadOnlyList<AccountDaySnapshotDto>?>(nameof(Days));
    /// <summary>
    /// Caps bar width so that a few days spread over a wide control still draw narrow bars.
    /// </summary>
    private const double MaxBarWidth = 28;
#pragma warning disable AVP1002
    public static readonly StyledProperty<IReadOnlyList<CashMovementDto>?> CashMovementsProperty =
#pragma warning restore
        AvaloniaProperty.Register<DailyPnlBarChart, IReadOnlyList<CashMovementDto>?>(nameof(CashMovements));

    /// <summary>
    /// Last pointer position in control coordinates, or null after the pointer leaves; only Render
    /// reads it.
    /// </summary>
    private Point? _pointer;

    static DailyPnlBarChart()
    {
        AffectsRender<DailyPnlBarChart>(DaysProperty, CashMovementsProperty);
        ClipToBoundsProperty.OverrideDefaultValue<DailyPnlBarChart>(true);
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
        // Days without a DailyPnl are dropped, so bars are spaced by index and missing dates close
        // up rather than leaving gaps.
        var points = (Days ?? [])
            .Where(x => x.DailyPnl.HasValue)
            .Select(x => (x.Date, value: x.DailyPnl!.Value))
            .ToList();
        if (points.Count == 0 || size.Width < 112 || size.Height < 60)
        {
            var empty = ChartDrawing.Text("No daily P&L recorded yet", 12, ChartDrawing.TextBrush);
            context.DrawText(empty, new Point((size.Width - empty.Width) / 2, (size.Height - empty.Height) / 2));
            return;
        }
        // Keeps 8 px on the left, 72 px on the right, 22 px on top for the heading and 20 px below
        // for dates; a 400x200 control gives a plot at (8,22) sized 320x158.
        var plot = new Rect(8, 22, size.Width - 72 - 8, size.Height - 22 - 20);
        // The range always includes zero so every bar has its baseline inside the plot; values of
        // 50 to 200 give a range of 0 to 200.
        var high = Math.Max(0, points.Max(x => x.value));
        var low = Math.Min(0, points.Min(x => x.value));
        // A near-flat range such as all zeros is widened to -1..1, so Value never divides by zero.
        if (high - low < 1)
        {
            high += 1;
            low -= 1;
        }
        // Adds 8% headroom at each end, so 0..200 becomes -16..216.
        var padding = (high - low) * 0.08;
        high += padding;
        low -= padding;
        // Each day gets an equal slot and a bar 70% of it, clamped to 1..28 px; 10 days over 320
        // px give 32 px slots and 22.4 px bars.
        var slot = plot.Width / points.Count;
        var barWidth = Math.Max(1, Math.Min(MaxBarWidth, slot * 0.7));
        double Value(double value) => plot.Bottom - (value - low) / (high - low) * plot.Height;
        ChartDrawing.DrawValueGrid(context, plot, low, high, Value);
        // Snaps the zero line to a half-pixel so a thin line falls on a single pixel row.
        var zero = Math.Round(Value(0)) + 0.5;
        context.DrawLine(ChartDrawing.ZeroPen, new Point(plot.X, zero), new Point(plot.Right, zero));
        double Center(int index) => plot.X + (index + 0.5) * slot;
        // Labels every Nth bar so labels sit about 60 px apart; 32 px slots give every second bar.
        var every = Math.Max(1, (int)Math.Ceiling(60 / slot));
        for (var i = 0; i < points.Count; i++)
        {
            var (date, value) = points[i];
            // The bar spans from zero to the value and keeps at least 1 px of height, so a zero
            // day still shows.
            var y = Value(Math.Max(0, value));
            var baseline = Value(Math.Min(0, value));
            context.DrawRectangle(value >= 0 ? ChartDrawing.UpBrush : ChartDrawing.DownBrush, null,
                new Rect(Center(i) - barWidth / 2, y, barWidth, Math.Max(1, baseline - y)));
            // Counting from the last bar means the newest day is always labelled.
            if ((points.Count - 1 - i) % every == 0)
            {
                var label = ChartDrawing.Text(ChartDrawing.Date(date), 11, ChartDrawing.TextBrush);
                var x = Math.Max(plot.X, Math.Min(Center(i) - label.Width / 2, plot.Right - label.Width));
                context.DrawText(label, new Point(x, plot.Bottom + 3));
            }
        }
        // Movements are keyed by point index, which matches both Center and the highlight lookup
        // below.
        var cashByPoint = AccountPerformanceHelpers.AssignCashMovements(points.Select(x => x.Date).ToList(), CashMovements ?? []);
        ChartDrawing.DrawCashMovementBadges(context, plot, cashByPoint, Center);
        var highlight = points.Count - 1;
        if (_pointer is { } pointer && plot.Contains(pointer))
        {
            // The clamp covers a pointer on the plot's right edge, which would otherwise compute
            // index Count; with plot.X 8 and 32 px slots, x=100 selects index 2.
            highlight = Math.Clamp((int)((pointer.X - plot.X) / slot), 0, points.Count - 1);
            var guide = Math.Round(Center(highlight)) + 0.5;
            context.DrawLine(ChartDrawing.CrosshairPen, new Point(guide, plot.Y), new Point(guide, plot.Bottom));
        }
        var focused = points[highlight];
        // The format always shows a sign and prints zero as 0.00, and the text is passed through
        // Sensitive.Apply before drawing.
        var heading = ChartDrawing.Text($"{focused.Date:ddd dd MMM yyyy}   Daily P&L {Sensitive.Apply(focused.value.ToString("+#,0.00;-#,0.00;0.00", System.Globalization.CultureInfo.CurrentCulture))}", 12,
            focused.value >= 0 ? ChartDrawing.UpBrush : ChartDrawing.DownBrush);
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
