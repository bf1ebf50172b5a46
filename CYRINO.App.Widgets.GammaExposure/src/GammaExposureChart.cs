namespace CYRINO.App.Widgets.GammaExposure;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.GammaExposure;
using CYRINO.Contracts.Helpers;

// Draws the gamma exposure-by-strike profile as a bar chart. Each strike carries a
// call and a signed put exposure, so it renders as a butterfly with the net column
// inside. Spot, Gamma Flip and Magnet are drawn as vertical price lines, the magnet
// curve is overlaid on its own 0-100% scale, and exposure values ride a right-hand scale.
public class GammaExposureChart : Control
{
    // Width of the reserved right-hand value axis and the bottom strike axis.
    private const double ValueAxisWidth = 64;
    private const double StrikeAxisHeight = 20;
    private const double TopPadding = 22;
    private const double MaxBarWidth = 26;
    private const double PriceLabelRowHeight = 14;
    private const double PriceLabelGap = 6;

    public static readonly StyledProperty<GammaExposureDto?> ExposureProperty =
        AvaloniaProperty.Register<GammaExposureChart, GammaExposureDto?>(nameof(Exposure));

    // Background and profile colors.
    private static readonly ImmutableSolidColorBrush Background = new(Color.Parse("#15181D"));
    private static readonly ImmutableSolidColorBrush UpBrush = new(Color.Parse("#26A69A"));
    private static readonly ImmutableSolidColorBrush DownBrush = new(Color.Parse("#EF5350"));
    private static readonly ImmutableSolidColorBrush CallBrush = new(Color.Parse("#4026A69A"));
    private static readonly ImmutableSolidColorBrush PutBrush = new(Color.Parse("#40EF5350"));
    private static readonly ImmutableSolidColorBrush TextBrush = new(Color.Parse("#8A93A3"));
    private static readonly ImmutableSolidColorBrush SpotBrush = new(Color.Parse("#4C8DFF"));
    private static readonly ImmutableSolidColorBrush FlipBrush = new(Color.Parse("#F0883E"));
    private static readonly ImmutableSolidColorBrush MagnetBrush = new(Color.Parse("#AB47BC"));
    private static readonly ImmutableSolidColorBrush MagnetCurveBrush = new(Color.Parse("#00BCD4"));
    private static readonly IPen MagnetCurvePen = new ImmutablePen(MagnetCurveBrush, 1.5, lineJoin: PenLineJoin.Round);
    private static readonly IPen MagnetMidPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#5000BCD4")), 1,
        new ImmutableDashStyle([1, 3], 0));
    private static readonly ImmutableSolidColorBrush HoverBrush = new(Color.Parse("#14FFFFFF"));
    private static readonly IPen GridPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#222731")));
    private static readonly IPen ZeroPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#3A4150")));
    private static readonly IPen SpotPen = new ImmutablePen(SpotBrush, 1.5);
    private static readonly IPen FlipPen = new ImmutablePen(FlipBrush, 1.5, new ImmutableDashStyle([4, 3], 0));
    private static readonly IPen MagnetPen = new ImmutablePen(MagnetBrush, 1.5, new ImmutableDashStyle([1, 2], 0));

    private Point? _pointer;

    static GammaExposureChart()
    {
        // A new exposure object triggers a redraw, which replacing the object does and mutating
        // its contents does not.
        AffectsRender<GammaExposureChart>(ExposureProperty);
        // Clipping keeps price labels and text that overrun the control from painting outside it.
        ClipToBoundsProperty.OverrideDefaultValue<GammaExposureChart>(true);
    }

    public GammaExposureDto? Exposure
    {
        get => GetValue(ExposureProperty);
        set => SetValue(ExposureProperty, value);
    }

    public override void Render(DrawingContext context)
    {
        var bounds = Bounds.Size;
        context.DrawRectangle(Background, null, new Rect(bounds));

        var strikes = Exposure?.Strikes ?? [];
        // Below these sizes the reserved axes would leave no usable plot, so only the background
        // is drawn.
        if (strikes.Count == 0 || bounds.Width < 104 || bounds.Height < 80)
        {
            return;
        }

        // The bar plot occupies the chart minus its reserved axes.
        var plot = new Rect(8, TopPadding, bounds.Width - ValueAxisWidth - 8, bounds.Height - TopPadding - StrikeAxisHeight);

        // The Y scale spans the strongest wall extents, padded just enough that the tallest bar stays on plot.
        var curve = Exposure!.MagnetCurve;
        // Clamping against 0 keeps the zero line always inside the scale, even when every exposure
        // shares one sign.
        var high = Math.Max(0, strikes.Max(x => Math.Max(x.CallExposure, x.NetExposure)));
        var low = Math.Min(0, strikes.Min(x => Math.Min(x.PutExposure, x.NetExposure)));
        // If all exposures are zero the range would be empty and Y would divide by zero, so a
        // symmetric ±1 scale is used instead.
        if (high - low <= 0)
        {
            high = 1;
            low = -1;
        }
        // A 6% margin on each side. With high 10 and low -5 the pad is 0.9, so the scale runs from
        // -5.9 to 10.9.
        var pad = (high - low) * 0.06;
        high += pad;
        low -= pad;

        var slot = plot.Width / strikes.Count;
        // Bars fill 75% of their slot, capped at MaxBarWidth and never narrower than one pixel.
        var barWidth = Math.Max(1, Math.Min(MaxBarWidth, slot * 0.75));

        double X(int index) => plot.X + ((index + 0.5) * slot);
        double Y(double value) => plot.Bottom - ((value - low) / (high - low) * plot.Height);
        // Magnet curve values are fractions from 0 to 1, mapped onto the plot's full height
        // independently of the exposure scale.
        double YMagnet(double value) => plot.Bottom - (value * plot.Height);

        // Hover highlight and the value grid behind the bars.
        var hovered = _pointer is { } point && plot.Contains(point) ? (int?)Math.Clamp((int)((point.X - plot.X) / slot), 0, strikes.Count - 1) : null;
        if (hovered is int h)
        {
            context.DrawRectangle(HoverBrush, null, new Rect(X(h) - (slot / 2), plot.Y, slot, plot.Height));
        }
        DrawValueGrid(context, plot, low, high, Y);

        // The zero line.
        var zero = Math.Round(Y(0)) + 0.5;
        context.DrawLine(ZeroPen, new Point(plot.X, zero), new Point(plot.Right, zero));

        // Strike labels are thinned so they sit at least about 44 pixels apart. With a 10-pixel
        // slot, every 5th strike is labelled.
        var labelStep = Math.Max(1, (int)Math.Ceiling(44 / slot));
        for (var index = 0; index < strikes.Count; index++)
        {
            var strike = strikes[index];
            // Calls rise from zero, puts fall below it.
            DrawBar(context, X(index), barWidth, Y(strike.CallExposure), Y(0), CallBrush);
            DrawBar(context, X(index), barWidth, Y(0), Y(strike.PutExposure), PutBrush);
            // The net bar carries the brighter tone inside the wings.
            var net = strike.NetExposure;
            // The net bar is half the wing width and always spans from zero toward its sign. Zero
            // net counts as positive for its colour.
            DrawBar(context, X(index), Math.Max(1, barWidth * 0.5), Y(Math.Max(0, net)), Y(Math.Min(0, net)), net >= 0 ? UpBrush : DownBrush);

            if (index % labelStep == 0)
            {
                var label = Text(FormatStrike(strike.Strike), 11, TextBrush);
                // The strike label is centred under its column but clamped so edge labels stay
                // within the plot width.
                var labelX = Math.Max(plot.X, Math.Min(X(index) - (label.Width / 2), plot.Right - label.Width));
                context.DrawText(label, new Point(labelX, plot.Bottom + 3));
            }
        }

        DrawMagnetScale(context, plot);
        DrawMagnetCurve(context, strikes, X, YMagnet, curve);

        var lines = new (double? Value, IPen Pen, IBrush Brush, string Name)[]
        {
            (Exposure.SpotPrice, SpotPen, SpotBrush, "Spot"),
            (Exposure.GammaFlip, FlipPen, FlipBrush, "Flip"),
            (Exposure.Magnet, MagnetPen, MagnetBrush, "Magnet"),
        };
        DrawPriceLines(context, plot, strikes, X, lines);

        // Hover replaces the title line: strike, net/call/put exposure and open interest.
        var title = hovered is int at
            ? Text(
                $"{FormatStrike(strikes[at].Strike)}   Net {GammaExposureHelpers.FormatExposure(strikes[at].NetExposure)}   Calls {GammaExposureHelpers.FormatExposure(strikes[at].CallExposure)} (OI {FormatHelpers.Quantity(strikes[at].CallOpenInterest)})" +
                $"   Puts {GammaExposureHelpers.FormatExposure(strikes[at].PutExposure)} (OI {FormatHelpers.Quantity(strikes[at].PutOpenInterest)})",
                12,
                strikes[at].NetExposure >= 0 ? UpBrush : DownBrush)
            : Text("Gamma exposure per 1% move, by strike", 12, TextBrush);
        context.DrawText(title, new Point(8, 3));
    }

    // Fills a vertical bar spanning between the two exposures at a strike's column.
    private static void DrawBar(DrawingContext context, double centerX, double width, double top, double bottom, IBrush brush)
    {
        // Spans under half a pixel, including zero exposures, are skipped rather than drawn as
        // slivers.
        if (bottom - top < 0.5)
        {
            return;
        }
        context.DrawRectangle(brush, null, new Rect(centerX - (width / 2), top, width, bottom - top));
    }

    // The magnet scale: the plot's vertical extent is the 0-100% range, with 100% at the top and a
    // dashed midline. Labels tag those edges so the overlay's units are read from the chart itself.
    private static void DrawMagnetScale(DrawingContext context, Rect plot)
    {
        var middle = Math.Round(plot.Y + (plot.Height / 2)) + 0.5;
        context.DrawLine(MagnetMidPen, new Point(plot.X, middle), new Point(plot.Right, middle));
        foreach (var (label, ratio) in new (string Label, double Y)[] { ("100%", plot.Y), ("50%", middle), ("0%", plot.Bottom) })
        {
            var text = Text(label, 10, MagnetCurveBrush);
            // Labels are vertically centred on their mark but clamped so the 100% and 0% tags stay
            // inside the plot.
            var y = Math.Clamp(ratio - (text.Height / 2), plot.Y, plot.Bottom - text.Height);
            context.DrawText(text, new Point(plot.Right - text.Width - 3, y));
        }
    }

    // The magnet curve: each point's price is placed on the strike axis and its value on the 0-100% scale.
    private static void DrawMagnetCurve(
        DrawingContext context,
        IReadOnlyList<GammaExposureStrikeDto> strikes,
        Func<int, double> x,
        Func<double, double> y,
        IReadOnlyList<GammaExposureCurvePointDto> curve)
    {
        var geometry = new StreamGeometry();
        using (var path = geometry.Open())
        {
            var started = false;
            foreach (var curvePoint in curve)
            {
                if (GetX(strikes, x, curvePoint.Price) is not { } px)
                {
                    continue;
                }
                var point = new Point(px, y(curvePoint.Value));
                if (started)
                {
                    path.LineTo(point);
                }
                else
                {
                    // The first usable point opens the figure unfilled, and later points extend
                    // it.
                    path.BeginFigure(point, false);
                }
                started = true;
            }
            // When no point maps onto the strike range, the figure is never begun, so nothing is
            // ended or drawn.
            if (!started)
            {
                return;
            }
            path.EndFigure(false);
        }
        context.DrawGeometry(null, MagnetCurvePen, geometry);
    }

    // Draws lines at values through the profile, converting strike values to plot x.
    private static void DrawPriceLines(
        DrawingContext context,
        Rect plot,
        IReadOnlyList<GammaExposureStrikeDto> strikes,
        Func<int, double> x,
        IReadOnlyList<(double? Value, IPen Pen, IBrush Brush, string Name)> lines)
    {
        var drawn = new List<(double X, double Value, IPen Pen, IBrush Brush, string Name)>();
        foreach (var (value, pen, brush, name) in lines)
        {
            if (value is not { } price ||
                GetX(strikes, x, price) is not { } lx)
            {
                continue;
            }
            // Snapping to a whole pixel plus 0.5 keeps 1-pixel-wide strokes crisp instead of
            // smeared across two columns.
            drawn.Add((Math.Round(lx) + 0.5, price, pen, brush, name));
        }

        // Lines are drawn in reverse list order so the first entry, Spot, is painted last and sits
        // on top where lines coincide.
        for (var index = drawn.Count - 1; index >= 0; index--)
        {
            context.DrawLine(drawn[index].Pen, new Point(drawn[index].X, plot.Y), new Point(drawn[index].X, plot.Bottom));
        }

        const double RowHeight = PriceLabelRowHeight;
        var labelX = new List<(int Row, double Left, double Right)>();
        foreach (var line in drawn)
        {
            var text = Text($"{line.Name} {FormatHelpers.Price(line.Value)}", 11, line.Brush);
            // The label starts just right of its line but is clamped to stay inside the plot, and a
            // label wider than the plot starts at its left edge.
            var left = Math.Max(plot.X, Math.Min(line.X + 4, plot.Right - text.Width));
            var right = left + text.Width;

            var row = 0;
            // Each label takes the lowest row where it doesn't overlap any placed label, counting
            // a PriceLabelGap margin on both sides. Labels are placed greedily in list order, so
            // earlier lines keep the top row.
            while (labelX.Any(t => t.Row == row && left < t.Right + PriceLabelGap && right + PriceLabelGap > t.Left))
            {
                row++;
            }
            labelX.Add((row, left, right));
            context.DrawText(text, new Point(left, plot.Y + 2 + (row * RowHeight)));
        }
    }

    // Converts a strike value to plot x by interpolating between the two strikes that bracket it.
    private static double? GetX(IReadOnlyList<GammaExposureStrikeDto> strikes, Func<int, double> x, double price)
    {
        if (strikes.Count == 1)
        {
            // With a single strike there is nothing to interpolate between, so only an exact match
            // gets a position.
            return Math.Abs(strikes[0].Strike - price) < 1e-9 ? x(0) : null;
        }
        // The first bracket that contains the price wins, so a price equal to a shared strike uses
        // the left pair.
        for (var i = 0; i < strikes.Count - 1; i++)
        {
            var lower = strikes[i].Strike;
            var upper = strikes[i + 1].Strike;
            if (price < lower || price > upper)
            {
                continue;
            }
            // Linear interpolation inside the bracketing pair, assuming strikes are in ascending
            // order. With strikes 100 and 105 at x 50 and 70, price 102 lands at 50 + 20 × 0.4 =
            // 58. Duplicate strikes (upper == lower) snap to the lower column rather than dividing
            // by zero.
            return x(i) + ((x(i + 1) - x(i)) * (upper > lower ? (price - lower) / (upper - lower) : 0));
        }
        // Prices outside the strike range return null, and callers skip that curve point or price
        // line.
        return null;
    }

    // Draws horizontal grid lines at clean exposure steps and writes each value on the right-hand scale.
    private static void DrawValueGrid(DrawingContext context, Rect plot, double low, double high, Func<double, double> y)
    {
        // Aims for roughly one grid line per 40 pixels of height, with at least two intervals. It
        // then rounds to a 1-2-5 step.
        var step = NiceStep((high - low) / Math.Max(2, plot.Height / 40));
        // The grid starts at the first multiple of the step at or above low, so lines fall on
        // round values.
        for (var value = Math.Ceiling(low / step) * step; value <= high; value += step)
        {
            var gridY = Math.Round(y(value)) + 0.5;
            context.DrawLine(GridPen, new Point(plot.X, gridY), new Point(plot.Right, gridY));

            var label = Text(GammaExposureHelpers.FormatExposure(value), 11, TextBrush);
            context.DrawText(label, new Point(plot.Right + 6, gridY - (label.Height / 2)));
        }
    }

    // Rounds a raw step up to the nearest 1-2-5 magnitude, so grid lines land on readable values.
    private static double NiceStep(double raw)
    {
        // A zero, negative or NaN raw step would break the logarithm, so it falls back to 1.
        if (raw <= 0 || double.IsNaN(raw))
        {
            return 1;
        }
        // For example, raw 3700 gives magnitude 1000 and fraction 3.7, which rounds up to a step
        // of 5000.
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        var fraction = raw / magnitude;
        return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * magnitude;
    }

    // Strike labels drop trailing zeros so whole-number strikes read cleanly.
    private static string FormatStrike(double strike)
        => strike.ToString("0.##", CultureInfo.CurrentCulture);

    private static FormattedText Text(string text, double size, IBrush brush)
        => new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, Typeface.Default, size, brush);

    protected override void OnPointerMoved(PointerEventArgs e)
    {
        base.OnPointerMoved(e);
        _pointer = e.GetPosition(this);
        // Every pointer move repaints so the hover highlight and title follow the cursor.
        InvalidateVisual();
    }

    protected override void OnPointerExited(PointerEventArgs e)
    {
        base.OnPointerExited(e);
        // Clearing the pointer on exit removes the hover highlight and restores the default title.
        _pointer = null;
        InvalidateVisual();
    }
}
