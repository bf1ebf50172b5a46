/*
 * A custom Avalonia control that paints telemetry samples as five stacked lanes sharing one time
 * window, and lets pointer input change that window and a selection. Render finds the visible
 * index range with FindFirst, then draws each lane through DrawLane, followed by spike bands, the
 * selection, the time axis and the hover marker. X and Time convert between moments and pixels
 * from ViewStart, ViewEnd and Plot, so painting and input handlers agree on positions. FindFirst
 * binary-searches Samples, and DrawLane merges samples column by column, so both rely on Samples
 * being in ascending Time order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using CYRINO.Contracts.Dtos.Telemetry;

namespace CYRINO.TelemetryViewer;

/// <summary>
/// The session timeline. Draws stacked lanes that share one horizontal time axis: each
/// lane rescales its own data but every lane uses the same window, so a spike in one
/// metric lines up vertically with what the other metrics were doing at that moment.
/// Named spikes are drawn over the lanes as a translucent time range.
/// Hovering shows every value at the cursor's moment; dragging selects a span.
///
/// The plot is path-based: Render builds one StreamGeometry per series.
/// </summary>
public class TimelineChart : Control
{
    public static readonly StyledProperty<IReadOnlyList<TelemetrySampleDto>?> SamplesProperty =
        AvaloniaProperty.Register<TimelineChart, IReadOnlyList<TelemetrySampleDto>?>(nameof(Samples));

    public static readonly StyledProperty<IReadOnlyList<TelemetrySpikeDto>?> SpikesProperty =
        AvaloniaProperty.Register<TimelineChart, IReadOnlyList<TelemetrySpikeDto>?>(nameof(Spikes));

    public static readonly StyledProperty<int> CoresProperty =
        AvaloniaProperty.Register<TimelineChart, int>(nameof(Cores), 1);

    /// <summary>
    /// ViewStart and ViewEnd bind two-way, so wheel zooming in OnPointerWheelChanged writes the new
    /// window back to the bound source.
    /// </summary>
    public static readonly StyledProperty<DateTimeOffset> ViewStartProperty =
        AvaloniaProperty.Register<TimelineChart, DateTimeOffset>(nameof(ViewStart), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<DateTimeOffset> ViewEndProperty =
        AvaloniaProperty.Register<TimelineChart, DateTimeOffset>(nameof(ViewEnd), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>
    /// A null SelectionStart or SelectionEnd means no selection; Render draws the band only when
    /// both are set, in either order.
    /// </summary>
    public static readonly StyledProperty<DateTimeOffset?> SelectionStartProperty =
        AvaloniaProperty.Register<TimelineChart, DateTimeOffset?>(nameof(SelectionStart), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    public static readonly StyledProperty<DateTimeOffset?> SelectionEndProperty =
        AvaloniaProperty.Register<TimelineChart, DateTimeOffset?>(nameof(SelectionEnd), defaultBindingMode: Avalonia.Data.BindingMode.TwoWay);

    /// <summary>
    /// Width kept free on the right of the plot for each lane's scale labels, which are drawn at
    /// rect.Right + 4.
    /// </summary>
    private const double AxisWidth = 64;
    private const double TimeAxisHeight = 20;
    private const double LaneGap = 6;
    /// <summary>
    /// Zooming in never narrows the window below this span; there is no upper limit when zooming
    /// out.
    /// </summary>
    private static readonly TimeSpan MinSpan = TimeSpan.FromSeconds(10);

    private static readonly IBrush BackgroundBrush = new SolidColorBrush(Color.Parse("#14171C"));
    private static readonly IBrush LaneBackground = new SolidColorBrush(Color.Parse("#1B1E24"));
    private static readonly IBrush TextBrush = new SolidColorBrush(Color.Parse("#8A93A3"));
    private static readonly IBrush ValueBrush = new SolidColorBrush(Color.Parse("#D0D4DC"));
    private static readonly IBrush SpikeBrush = new SolidColorBrush(Color.Parse("#40EF5350"));
    private static readonly IBrush SelectionBrush = new SolidColorBrush(Color.Parse("#402E7DD7"));
    private static readonly IPen GridPen = new Pen(new SolidColorBrush(Color.Parse("#2C313A")), 1);
    private static readonly IPen ThresholdPen = new Pen(new SolidColorBrush(Color.Parse("#EF5350")), 1, new DashStyle(new[] { 4d, 4d }, 0));
    private static readonly IPen HoverPen = new Pen(new SolidColorBrush(Color.Parse("#808A93A3")), 1);
    private static readonly Typeface Typeface = new(FontFamily.Default);

    /// <summary>
    /// Lanes are drawn top to bottom in this order. Each threshold function receives Cores, so the
    /// CPU line at 4 cores sits at 1.5 / 4 * 100 = 37.5. The memory lane passes null and draws no
    /// threshold. UI latency raises its minimum scale to 50, and the other lanes keep the default
    /// of 10.
    /// </summary>
    private static readonly Lane[] Lanes =
    {
        new("CPU %", new[] { new Series("cpu", x => x.CpuPercent, "#4FC3F7") },
            cores => 1.5 / Math.Max(cores, 1) * 100),
        new("UI latency ms", new[]
            {
                new Series("normal", x => x.UiLatencyMaxMs, "#FFB74D"),
                new Series("background", x => x.UiBackgroundMaxMs, "#80FFB74D"),
            }, _ => 200, 50),
        new("Memory MB", new[]
        {
            new Series("working set", x => x.WorkingSetMb, "#81C784"),
            new Series("GC heap", x => x.GcHeapMb, "#BA68C8"),
        }, null),
        new("Alloc MB/s", new[] { new Series("alloc", x => x.AllocMbPerSecond, "#4DB6AC") }, _ => 256),
        new("GC pause ms", new[]
        {
            new Series("pause", x => x.GcPauseMs, "#E57373"),
            new Series("gen2", x => x.Gen2, "#90A4AE"),
        }, _ => 100),
    };

    public IReadOnlyList<TelemetrySampleDto>? Samples
    {
        get => GetValue(SamplesProperty);
        set => SetValue(SamplesProperty, value);
    }

    public IReadOnlyList<TelemetrySpikeDto>? Spikes
    {
        get => GetValue(SpikesProperty);
        set => SetValue(SpikesProperty, value);
    }

    public int Cores
    {
        get => GetValue(CoresProperty);
        set => SetValue(CoresProperty, value);
    }

    public DateTimeOffset ViewStart
    {
        get => GetValue(ViewStartProperty);
        set => SetValue(ViewStartProperty, value);
    }

    public DateTimeOffset ViewEnd
    {
        get => GetValue(ViewEndProperty);
        set => SetValue(ViewEndProperty, value);
    }

    public DateTimeOffset? SelectionStart
    {
        get => GetValue(SelectionStartProperty);
        set => SetValue(SelectionStartProperty, value);
    }

    public DateTimeOffset? SelectionEnd
    {
        get => GetValue(SelectionEndProperty);
        set => SetValue(SelectionEndProperty, value);
    }

    /// <summary>
    /// Last pointer position, used to pick the hover sample; it is null after the pointer leaves.
    /// </summary>
    private Point? _hover;
    /// <summary>
    /// Set only while a left press that began inside the plot is held, and cleared on release.
    /// </summary>
    private double? _dragStartX;
    /// <summary>
    /// Becomes true once the pointer moves 3px from the press, which turns a click into a drag
    /// selection.
    /// </summary>
    private bool _dragged;

    static TimelineChart()
    {
        // Any change to these properties repaints. Hover changes are not properties, so the
        // pointer handlers call InvalidateVisual themselves.
        AffectsRender<TimelineChart>(SamplesProperty, SpikesProperty, CoresProperty, ViewStartProperty,
            ViewEndProperty, SelectionStartProperty, SelectionEndProperty);
        ClipToBoundsProperty.OverrideDefaultValue<TimelineChart>(true);
        // Focusable has to be true here, or the Focus() call in OnPointerPressed would have no
        // effect.
        FocusableProperty.OverrideDefaultValue<TimelineChart>(true);
    }

    /// <summary>
    /// The plot starts at the left edge and leaves room for the value axis on the right and the
    /// time axis below; both sizes clamp to zero on a tiny control.
    /// </summary>
    private Rect Plot => new(0, 0, Math.Max(0, Bounds.Width - AxisWidth), Math.Max(0, Bounds.Height - TimeAxisHeight));

    public override void Render(DrawingContext context)
    {
        var size = Bounds.Size;
        context.DrawRectangle(BackgroundBrush, null, new Rect(size));

        var samples = Samples ?? Array.Empty<TelemetrySampleDto>();
        var plot = Plot;
        var windowMs = (ViewEnd - ViewStart).TotalMilliseconds;
        // A zero or negative window would divide by zero in X, so it is handled like an empty list
        // or a plot too small to hold five readable lanes.
        if (samples.Count == 0 || windowMs <= 0 || plot.Width < 40 || plot.Height < 60)
        {
            var text = Text("No samples to show", 12, TextBrush);
            context.DrawText(text, new Point((size.Width - text.Width) / 2, (size.Height - text.Height) / 2));
            return;
        }

        // The gaps are shared out before dividing, e.g. a 400px plot gives (400 - 4 * 6) / 5 =
        // 75.2px per lane.
        var laneHeight = (plot.Height - LaneGap * (Lanes.Length - 1)) / Lanes.Length;
        // Lower bound: the first sample at or after one second before ViewStart.
        var first = FindFirst(samples, ViewStart - TimeSpan.FromSeconds(1));
        // Exclusive upper bound for the lane loops, widened by one second past ViewEnd so samples
        // just beyond either edge are still drawn and count toward scaling.
        var last = FindFirst(samples, ViewEnd + TimeSpan.FromSeconds(1));
        // Hover applies only while the pointer is over the plot and not the axis. Nearest searches
        // the whole list, not just the visible range.
        var hover = _hover is { X: var pointerX } && pointerX <= plot.Right ? Nearest(samples, pointerX) : null;

        for (var l = 0; l < Lanes.Length; l++)
        {
            var rect = new Rect(plot.X, l * (laneHeight + LaneGap), plot.Width, laneHeight);
            context.DrawRectangle(LaneBackground, null, rect);
            DrawLane(context, Lanes[l], rect, samples, first, last, hover);
        }

        // Spikes span every lane, so they are drawn on top of them as a translucent band.
        foreach (var spike in Spikes ?? Array.Empty<TelemetrySpikeDto>())
        {
            // Spikes up to one second past ViewEnd are kept, because each band extends leftward
            // from its spike's time.
            if (spike.Time < ViewStart || spike.Time > ViewEnd + TimeSpan.FromSeconds(1))
                continue;
            var x = X(spike.Time);
            // The band spans roughly the second before the spike, e.g. 10px wide at 600px over
            // 60s, and never narrower than 2px. Its left edge is held at the plot's left edge.
            context.DrawRectangle(SpikeBrush, null, new Rect(Math.Max(plot.X, x - Math.Max(2, PixelsPerSecond())), 0, Math.Max(2, PixelsPerSecond()), plot.Height));
        }

        if (SelectionStart is { } selStart && SelectionEnd is { } selEnd)
        {
            // Both ends are ordered and clamped to the plot, so a selection reaching outside the
            // window is drawn only up to the edge.
            var a = Math.Clamp(X(selStart < selEnd ? selStart : selEnd), plot.X, plot.Right);
            var b = Math.Clamp(X(selStart < selEnd ? selEnd : selStart), plot.X, plot.Right);
            // A 2px minimum keeps a zero-length selection visible.
            context.DrawRectangle(SelectionBrush, null, new Rect(a, 0, Math.Max(2, b - a), plot.Height));
        }

        DrawTimeAxis(context, plot);

        if (hover is not null)
        {
            var hx = X(hover.Time);
            context.DrawLine(HoverPen, new Point(hx, 0), new Point(hx, plot.Height));
            var stamp = Text(hover.Time.ToString("HH:mm:ss", CultureInfo.InvariantCulture), 11, ValueBrush);
            // The timestamp is centred on the hover line but kept between 0 and plot.Right, so it
            // stays clear of the value axis.
            context.DrawText(stamp, new Point(Math.Clamp(hx - stamp.Width / 2, 0, plot.Right - stamp.Width), plot.Bottom + 3));
        }
    }

    private void DrawLane(DrawingContext context, Lane lane, Rect rect, IReadOnlyList<TelemetrySampleDto> samples,
        int first, int last, TelemetrySampleDto? hover)
    {
        // Scale against the visible range only, so zooming in reveals fine detail instead
        // of flattening it against someone else's peak.
        var max = lane.MinScale;
        for (var i = first; i < last; i++)
            foreach (var series in lane.Series)
                max = Math.Max(max, series.Value(samples[i]));
        var line = lane.Threshold?.Invoke(Cores);
        // 10% headroom keeps the peak below the lane's top, e.g. a visible peak of 80 gives a
        // scale of 88.
        max *= 1.1;

        // The threshold line is skipped when it would lie above the scaled range.
        if (line is { } threshold && threshold <= max)
            context.DrawLine(ThresholdPen, new Point(rect.X, Bottom(threshold)), new Point(rect.Right, Bottom(threshold)));

        foreach (var series in lane.Series)
        {
            var geometry = new StreamGeometry();
            using (var ctx = geometry.Open())
            {
                var started = false;
                // Samples that fall on the same pixel column collapse to their max, so a
                // one-sample spike between two small values is not rounded away by the zoom.
                var pixel = int.MinValue;
                var pixelValue = 0.0;
                for (var i = first; i < last; i++)
                {
                    // The cast truncates, so every sample whose x falls in the same whole-pixel
                    // column shares one point.
                    var x = (int)X(samples[i].Time);
                    var value = series.Value(samples[i]);
                    if (x != pixel)
                    {
                        // A column is emitted only once the next column begins, after its max is
                        // final. The int.MinValue sentinel means nothing is pending yet.
                        if (pixel != int.MinValue) Point(ctx, pixel, pixelValue, ref started);
                        pixel = x;
                        pixelValue = value;
                    }
                    else
                        pixelValue = Math.Max(pixelValue, value);
                }

                // Flushes the last column, which no later column change would emit.
                if (pixel != int.MinValue)
                    Point(ctx, pixel, pixelValue, ref started);
            }

            // Each series gets its own 1.5px pen in the series colour. The geometry is stroked and
            // never filled.
            context.DrawGeometry(null, new Pen(series.Brush, 1.5), geometry);
        }

        var label = lane.Title;
        if (hover is not null)
            label += "   " + string.Join("  ", lane.Series.Select(x => $"{x.Name} {x.Value(hover).ToString("0.##", CultureInfo.InvariantCulture)}"));
        context.DrawText(Text(label, 11, hover is null ? TextBrush : ValueBrush), new Point(rect.X + 4, rect.Y + 1));
        context.DrawLine(GridPen, new Point(rect.Right, rect.Y), new Point(rect.Right, rect.Bottom));
        // The top label shows the scale including headroom, not the raw peak.
        context.DrawText(Text(max.ToString("0.#", CultureInfo.InvariantCulture), 10, TextBrush), new Point(rect.Right + 4, rect.Y + 1));
        context.DrawText(Text("0", 10, TextBrush), new Point(rect.Right + 4, rect.Bottom - 13));
        if (line is { } reference && reference <= max)
            context.DrawText(Text(reference.ToString("0.#", CultureInfo.InvariantCulture), 10, ThresholdPen.Brush!),
                new Point(rect.Right + 4, Bottom(reference) - 7));

        // Maps a value to a y position, keeping 14px at the lane's top free for the title. With a
        // 75.2px lane and max 88, a value of 44 sits 0.5 * 61.2 = 30.6px above the bottom. Values
        // outside 0..max clamp to the lane's edges.
        double Bottom(double value) => rect.Bottom - Math.Clamp(value / max, 0, 1) * (rect.Height - 14);

        // The first call for a series opens an unfilled figure, and each later call extends it
        // with a line segment. The started flag is passed by ref and is fresh for each series.
        void Point(StreamGeometryContext ctx, int x, double value, ref bool started)
        {
            var point = new Avalonia.Point(x, Bottom(value));
            if (!started)
            {
                ctx.BeginFigure(point, false);
                started = true;
            }
            else ctx.LineTo(point);
        }
    }

    /// <summary>
    /// Chooses a tick interval that keeps labels at least 90px apart, then walks the
    /// ticks across the window.
    /// </summary>
    private void DrawTimeAxis(DrawingContext context, Rect plot)
    {
        var steps = new[]
        {
            TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(30),
            TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(10), TimeSpan.FromMinutes(30),
            TimeSpan.FromHours(1), TimeSpan.FromHours(2), TimeSpan.FromHours(6),
        };
        var perSecond = PixelsPerSecond();
        // Takes the first step that puts ticks at least 90px apart, falling back to six hours. For
        // example, 600px over 300s is 2px/s, so 30s gives 60px and one minute (120px) is chosen.
        var step = steps.FirstOrDefault(x => x.TotalSeconds * perSecond >= 90, steps[^1]);
        // Rounds ViewStart's clock ticks down to a step boundary and adds one step. The first tick
        // is therefore strictly after ViewStart, even when ViewStart lies exactly on a boundary.
        var tick = ViewStart.Ticks - ViewStart.Ticks % step.Ticks + step.Ticks;
        while (tick <= ViewEnd.Ticks)
        {
            // Ticks are rebuilt in ViewStart's offset so labels show the same clock as the window.
            var time = new DateTimeOffset(tick, ViewStart.Offset);
            var x = X(time);
            context.DrawLine(GridPen, new Point(x, 0), new Point(x, plot.Height));
            // Seconds appear in labels only when the step is under a minute.
            var label = Text(time.ToString(step < TimeSpan.FromMinutes(1) ? "HH:mm:ss" : "HH:mm", CultureInfo.InvariantCulture), 10, TextBrush);
            context.DrawText(label, new Point(x - label.Width / 2, plot.Bottom + 3));
            tick += step.Ticks;
        }
    }

    /// <summary>
    /// The 0.001s floor keeps the division finite when the window is empty.
    /// </summary>
    private double PixelsPerSecond() => Plot.Width / Math.Max((ViewEnd - ViewStart).TotalSeconds, 0.001);

    /// <summary>
    /// A linear map, so times outside the window give x values outside the plot.
    /// </summary>
    private double X(DateTimeOffset time)
        => Plot.X + (time - ViewStart).TotalMilliseconds / (ViewEnd - ViewStart).TotalMilliseconds * Plot.Width;

    private DateTimeOffset Time(double x)
        => ViewStart + TimeSpan.FromMilliseconds((x - Plot.X) / Plot.Width * (ViewEnd - ViewStart).TotalMilliseconds);

    /// <summary>
    /// Returns the first index whose Time is not earlier than time, or Count if every sample is
    /// earlier. For example, times 0, 1, 2, 3s and a target of 1.5s give 2.
    /// </summary>
    private static int FindFirst(IReadOnlyList<TelemetrySampleDto> samples, DateTimeOffset time)
    {
        var lo = 0;
        var hi = samples.Count;
        while (lo < hi)
        {
            var mid = (lo + hi) / 2;
            if (samples[mid].Time < time) lo = mid + 1;
            else hi = mid;
        }
        return lo;
    }

    /// <summary>
    /// Compares the sample just before the lower bound with the one at it. On a tie the earlier
    /// sample wins, because at - 1 is checked first and a later candidate must be strictly closer.
    /// The result is null only for an empty list.
    /// </summary>
    private TelemetrySampleDto? Nearest(IReadOnlyList<TelemetrySampleDto> samples, double x)
    {
        var time = Time(x);
        var at = FindFirst(samples, time);
        TelemetrySampleDto? best = null;
        foreach (var candidate in new[] { at - 1, at })
        {
            if (candidate < 0 || candidate >= samples.Count) continue;
            if (best is not null && Math.Abs((samples[candidate].Time - time).Ticks) >= Math.Abs((best.Time - time).Ticks)) continue;
            best = samples[candidate];
        }
        return best;
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Only left presses over the plot start a drag. Capture keeps move and release events
        // arriving if the pointer leaves the control mid-drag.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed || e.GetPosition(this).X > Plot.Right) return;
        _dragStartX = e.GetPosition(this).X;
        _dragged = false;
        e.Pointer.Capture(this);
        Focus();
        e.Handled = true;
    }

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        var point = e.GetPosition(this);
        _hover = point;
        // Each move recomputes the selection from the press point to the current point, clamped to
        // the plot, so dragging in either direction works.
        if (_dragStartX is { } start && Math.Abs(point.X - start) >= 3)
        {
            _dragged = true;
            var plot = Plot;
            SelectionStart = Time(Math.Clamp(Math.Min(start, point.X), plot.X, plot.Right));
            SelectionEnd = Time(Math.Clamp(Math.Max(start, point.X), plot.X, plot.Right));
        }
        // Repaints on every move so the hover line follows the pointer even when no drag is
        // active.
        InvalidateVisual();
    }

    protected override void OnPointerReleased(PointerReleasedEventArgs e)
    {
        base.OnPointerReleased(e);
        // A release without an accepted press, such as a right click or a press on the axis,
        // changes nothing.
        if (_dragStartX is null) return;
        if (!_dragged)
        {
            // A click (no drag) selects the sample under the cursor, extended by one
            // sample interval so a brief spike surrounds at least one stored point.
            if (Samples is { Count: > 0 } samples && Nearest(samples, _dragStartX.Value) is { } sample)
            {
                // With IntervalMs 500 the selection becomes [t - 500ms, t]. The 1ms floor keeps
                // the span non-empty when IntervalMs is zero or negative.
                SelectionStart = sample.Time - TimeSpan.FromMilliseconds(Math.Max(sample.IntervalMs, 1));
                SelectionEnd = sample.Time;
            }
        }
        _dragStartX = null;
        e.Pointer.Capture(null);
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        _hover = null;
        InvalidateVisual();
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        // An empty window, as before any data sets it, has no time under the cursor to zoom about.
        if (ViewEnd == ViewStart) return;
        var plot = Plot;
        // The anchor is the time under the cursor, clamped to the plot so wheeling over the axis
        // zooms about the right edge.
        var at = Time(Math.Clamp(e.GetPosition(this).X, plot.X, plot.Right));
        // Wheeling up shrinks the window to 80%, and wheeling down grows it by 25%.
        var scale = e.Delta.Y > 0 ? 0.8 : 1.25;
        var start = ViewStart;
        var end = ViewEnd;
        var span = TimeSpan.FromTicks((long)((end - start).Ticks * scale));
        if (span < MinSpan) span = MinSpan;
        // Keeps the anchor at the same screen fraction. For a 0–100s window with the anchor at
        // 25s, zooming in gives span 80s and fraction 0.25, so the new window is 5–85s and 25s
        // still sits a quarter of the way in.
        var fraction = (at - start) / (end - start);
        var newStart = at - span * fraction;
        ViewEnd = newStart + span;
        ViewStart = newStart;
        e.Handled = true;
    }

    private static FormattedText Text(string text, double size, IBrush brush)
        => new(text, CultureInfo.InvariantCulture, FlowDirection.LeftToRight, Typeface, size, brush);

    /// <summary>
    /// MinScale is the lowest scale a lane can have before headroom. Threshold maps the core count
    /// to a reference value, or is null for no line.
    /// </summary>
    private sealed record Lane(string Title, Series[] Series, Func<int, double>? Threshold, double MinScale = 10);

    private sealed record Series(string Name, Func<TelemetrySampleDto, double> Value, string Color)
    {
        /// <summary>
        /// The brush is parsed once when the Series is created, not on every render.
        /// </summary>
        public IBrush Brush { get; } = new SolidColorBrush(Avalonia.Media.Color.Parse(Color));
    }
}
