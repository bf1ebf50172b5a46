using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// Price sparkline around a calendar event's release time. It draws
/// the chart for the fixed window from Lead before the release to the
/// end of the long window, the bars' high/low range, and the close
/// line. It also draws dashed grid lines at the short and long window
/// edges, the reference level, and a vertical marker at the release.
/// The view only draws.
/// </summary>
public class PriceMoveSparkline : Control
{
    /// <summary>The asset's bars, oldest first, covering the event.</summary>
    public static readonly StyledProperty<IReadOnlyList<BarDto>?> BarsProperty =
        AvaloniaProperty.Register<PriceMoveSparkline, IReadOnlyList<BarDto>?>(nameof(Bars));

    /// <summary>
    /// The event instant drawn as the release line and the anchor of
    /// the chart window. Nothing is drawn while it is null.
    /// </summary>
    public static readonly StyledProperty<DateTimeOffset?> MomentProperty =
        AvaloniaProperty.Register<PriceMoveSparkline, DateTimeOffset?>(nameof(Moment));

    /// <summary>
    /// The reference price, drawn as a dashed horizontal level. Null
    /// draws nothing. When the last close is below it, the close line
    /// is drawn in the negative color.
    /// </summary>
    public static readonly StyledProperty<double?> ReferencePriceProperty =
        AvaloniaProperty.Register<PriceMoveSparkline, double?>(nameof(ReferencePrice));

    private static readonly IBrush Fallback =
        new ImmutableSolidColorBrush(Avalonia.Media.Colors.Gray, 1);

    static PriceMoveSparkline()
    {
        AffectsRender<PriceMoveSparkline>(BarsProperty, MomentProperty, ReferencePriceProperty);
    }

    public IReadOnlyList<BarDto>? Bars
    {
        get => GetValue(BarsProperty);
        set => SetValue(BarsProperty, value);
    }

    public DateTimeOffset? Moment
    {
        get => GetValue(MomentProperty);
        set => SetValue(MomentProperty, value);
    }

    public double? ReferencePrice
    {
        get => GetValue(ReferencePriceProperty);
        set => SetValue(ReferencePriceProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        base.Render(context);

        // Nothing to draw without bars or a release instant.
        if (Bars is not { Count: > 0 } bars
            || Moment is not { } releaseTime)
            return;

        var width = Bounds.Width;
        var height = Bounds.Height;

        // Below this size there is no room for a readable chart, and the division in Y would still
        // be defined, so the guard only avoids drawing noise.
        if (width <= 4 || height <= 4)
            return;

        // The chart's own window, constant relative to the release
        // instant: Lead before it through the end of the long window.
        var start = releaseTime - CalendarStatsConstants.Lead;
        // The window length in seconds. X maps start to 0 and start plus span to width, so bars or
        // markers outside the window fall outside the bounds.
        var span = (CalendarStatsConstants.Lead + CalendarStatsConstants.LongWindow).TotalSeconds;
        var barDuration = TimeSpan.FromMinutes(1).TotalSeconds;

        var reference = ReferencePrice;

        // Range fitted to the data and the reference with a little
        // headroom — a flat window still gets a non-degenerate band.
        var low = bars.Min(x => x.Low);
        var high = bars.Max(x => x.High);

        if (reference is { } referenceForRange)
        {
            low = System.Math.Min(low, referenceForRange);
            high = System.Math.Max(high, referenceForRange);
        }

        // Eight percent headroom on each side. With low 100 and high 110, pad is 0.8 and the
        // fitted range is 99.2 to 110.8.
        var pad = (high - low) * 0.08;

        // A flat window, or one whose only point is the reference, gives zero range. The fallback
        // pad keeps high above low so Y never divides by zero. At price 2000 the pad is 1; near
        // zero it is at least 0.01.
        if (pad <= 0)
            pad = System.Math.Max(System.Math.Abs(high) * 0.0005, 0.01);

        low -= pad;
        high += pad;

        double X(DateTimeOffset time) => (time - start).TotalSeconds / span * width;
        double Y(double price) => (high - price) / (high - low) * height;

        var secondaryBrush = Find("SecondaryText");
        var positiveBrush = Find("PositiveBrush");
        var negativeBrush = Find("NegativeBrush");
        var warningBrush = Find("WarningBrush");

        // Dashed vertical lines at the ends of the short and long
        // windows, kept just inside the right edge.
        var gridPen = new Pen(secondaryBrush, 1) { DashStyle = new DashStyle([2, 3], 0) };

        foreach (var window in new[] { CalendarStatsConstants.ShortWindow, CalendarStatsConstants.LongWindow })
        {
            // The long window ends exactly at the right edge, where a 1-pixel line would be half
            // clipped, so it is pulled half a pixel inside.
            var x = System.Math.Min(X(releaseTime + window), width - 0.5);

            using (context.PushOpacity(0.35))
                context.DrawLine(gridPen, new Point(x, 0), new Point(x, height));
        }

        // One faint vertical line per bar from its high to its low,
        // centred on the bar's minute.
        var swingPen = new Pen(secondaryBrush, System.Math.Max(1, width / (span / barDuration) * 0.6));

        using (context.PushOpacity(0.25))
            foreach (var bar in bars)
            {
                // Bars are stamped at the start of their minute, so half a slot is added to centre
                // the stroke.
                var x = X(bar.Time) + (barDuration / span) * width / 2;

                context.DrawLine(swingPen, new Point(x, Y(bar.High)), new Point(x, Y(bar.Low)));
            }

        // The reference level, a little transparent so it reads as a
        // reference rather than a measured line.
        if (reference is { } referenceValue)
        {
            var y = Y(referenceValue);

            using (context.PushOpacity(0.6))
                context.DrawLine(new Pen(secondaryBrush, 1) { DashStyle = new DashStyle([3, 2], 0) }, new Point(0, y), new Point(width, y));
        }

        // Close line, negative when the last close is below the
        // reference, positive otherwise.
        var last = bars[^1].Close;
        var lineBrush = reference is { } referenceClose && last < referenceClose
            ? negativeBrush
            : positiveBrush;
        var pen = new Pen(lineBrush, 1.5);
        var geometry = new StreamGeometry();

        using (var line = geometry.Open())
        {
            // The line starts at the first bar's open and ends each segment at the end of that
            // bar's minute. The path therefore spans the bars' full time range rather than
            // stopping one minute short.
            line.BeginFigure(new Point(X(bars[0].Time), Y(bars[0].Open)), false);

            foreach (var bar in bars)
                line.LineTo(new Point(X(bar.Time.AddMinutes(1)), Y(bar.Close)), true);

            line.EndFigure(false);
        }

        context.DrawGeometry(null, pen, geometry);

        // The release instant as a warning-colored vertical line.
        var releaseX = X(releaseTime);

        context.DrawLine(new Pen(warningBrush, 1.5), new Point(releaseX, 0), new Point(releaseX, height));
    }

    /// <summary>
    /// Theme brushes are looked up per render so a theme change is picked up. A missing key or a
    /// non-brush resource falls back to gray instead of throwing.
    /// </summary>
    private IBrush Find(string key)
    {
        if (this.TryFindResource(key, ActualThemeVariant, out var resource) && resource is IBrush brush)
            return brush;

        return Fallback;
    }
}
