/*
 * Shared palette, layout constants and drawing helpers for the account performance views. Cash
 * movement badges are drawn here for both CashMovementIcon and the chart's badge rows. The value
 * grid picks a round step, draws lines and labels them in compact form. Labels that expose amounts
 * go through Sensitive, so hidden mode shows only kind names in the readout.
 */
using System.Globalization;
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.AccountPerformance;

internal static class ChartDrawing
{
    public static readonly ImmutableSolidColorBrush Background = new(Color.Parse("#15181D"));
    public static readonly ImmutableSolidColorBrush UpBrush = new(Color.Parse("#26A69A"));
    public static readonly ImmutableSolidColorBrush DownBrush = new(Color.Parse("#EF5350"));
    public static readonly ImmutableSolidColorBrush TextBrush = new(Color.Parse("#8A93A3"));
    public static readonly ImmutableSolidColorBrush LabelBrush = new(Color.Parse("#E6E8EB"));
    public static readonly ImmutableSolidColorBrush LineBrush = new(Color.Parse("#4C8DFF"));
    /// <summary>
    /// Uses the same RGB as LineBrush with an added alpha byte, so the filled area stays
    /// translucent.
    /// </summary>
    public static readonly ImmutableSolidColorBrush AreaBrush = new(Color.Parse("#334C8DFF"));
    public static readonly IPen GridPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#222731")));
    public static readonly IPen ZeroPen = new ImmutablePen(new ImmutableSolidColorBrush(Color.Parse("#3A4150")));
    /// <summary>
    /// Dashed 3 pixels on, 3 off.
    /// </summary>
    public static readonly IPen CrosshairPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Color.Parse("#6B7385")), 1, new ImmutableDashStyle([3, 3], 0));
    public static readonly IPen LinePen = new ImmutablePen(LineBrush, 1.5);
    public static readonly ImmutableSolidColorBrush DepositBrush = new(Color.Parse("#3FB950"));
    public static readonly ImmutableSolidColorBrush WithdrawalBrush = new(Color.Parse("#F0883E"));
    public static readonly ImmutableSolidColorBrush TransferBrush = new(Color.Parse("#A371F7"));

    /// <summary>
    /// The ring uses the background color, so neighbouring or stacked badges are cut out from each
    /// other and from the plot.
    /// </summary>
    private static readonly IPen BadgeRingPen = new ImmutablePen(Background, 1.5);
    private static readonly IPen GlyphPen = new ImmutablePen(
        new ImmutableSolidColorBrush(Colors.White), 1.6, lineCap: PenLineCap.Round);

    /// <summary>
    /// Pixel sizes for the chart's side and bottom axes, top margin and the vertical step between
    /// stacked badges.
    /// </summary>
    public const double ValueAxisWidth = 72;
    public const double DateAxisHeight = 20;
    public const double TopPadding = 22;
    public const double BadgeSlot = 14;

    /// <summary>
    /// Both transfer directions share one brush, as does any kind that is neither a deposit nor a
    /// withdrawal.
    /// </summary>
    public static IBrush GetBrush(CashMovementKind kind)
    {
        return kind switch
        {
            CashMovementKind.Deposit => DepositBrush,
            CashMovementKind.Withdrawal => WithdrawalBrush,
            _ => TransferBrush
        };
    }

    /// <summary>
    /// Draws a filled circle with a background-colored ring, then a white glyph sized at half the
    /// radius: a plus for deposits, a minus for withdrawals, and a vertical arrow for anything
    /// else.
    /// </summary>
    public static void DrawCashMovementBadge(DrawingContext context, Point center, CashMovementKind kind,
        double radius)
    {
        context.DrawEllipse(GetBrush(kind), BadgeRingPen, center, radius, radius);

        var (x, y) = (center.X, center.Y);
        var arm = radius * 0.5;
        switch (kind)
        {
            case CashMovementKind.Deposit:
                context.DrawLine(GlyphPen, new Point(x - arm, y), new Point(x + arm, y));
                context.DrawLine(GlyphPen, new Point(x, y - arm), new Point(x, y + arm));
                break;
            case CashMovementKind.Withdrawal:
                context.DrawLine(GlyphPen, new Point(x - arm, y), new Point(x + arm, y));
                break;
            default:
                // Y grows downward, so TransferIn (sign 1) puts the arrow tip below the center and
                // the arrow points down. Every other kind reaches this branch with sign -1 and
                // points up.
                var sign = kind == CashMovementKind.TransferIn ? 1 : -1;
                context.DrawLine(GlyphPen, new Point(x, y - arm * sign), new Point(x, y + arm * sign));
                context.DrawLine(GlyphPen, new Point(x - arm * 0.75, y + arm * sign * 0.25),
                    new Point(x, y + arm * sign));
                context.DrawLine(GlyphPen, new Point(x + arm * 0.75, y + arm * sign * 0.25),
                    new Point(x, y + arm * sign));
                break;
        }
    }

    public static void DrawCashMovementBadges(DrawingContext context, Rect plot,
        IReadOnlyDictionary<int, IReadOnlyList<CashMovementDto>> byPoint, Func<int, double> x)
    {
        foreach (var (index, items) in byPoint)
        {
            // At most three badges are drawn per point and any further movements are skipped. The
            // first badge is centered 8 pixels above the plot bottom (radius 6 plus 2), and each
            // next one sits BadgeSlot (14) higher, leaving a 2 pixel gap.
            for (var i = 0; i < Math.Min(3, items.Count); i++)
            {
                DrawCashMovementBadge(
                    context,
                    new Point(x(index), plot.Bottom - 7 - 1 - i * BadgeSlot),
                    items[i].Kind,
                    6);
            }
        }
    }

    public static void DrawCashMovementReadout(DrawingContext context, FormattedText readout,
        IReadOnlyList<CashMovementDto>? movements)
    {
        // Null or empty input draws nothing.
        if (movements == null || movements.Count <= 0)
            return;

        // In hidden mode only kind labels are listed. The whole line takes the first movement's
        // color and starts 8 pixels right of the existing readout.
        var text = Text("   " + string.Join(",  ", movements.Select(
                m => Sensitive.IsHidden ? CashMovementText.Label(m.Kind) : CashMovementText.Short(m))),
            12, GetBrush(movements[0].Kind));
        context.DrawText(text, new Point(8 + readout.Width, 3));
    }

    public static FormattedText Text(string text, double size, IBrush brush)
    {
        return new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            Typeface.Default, size, brush);
    }

    /// <summary>
    /// Rounds a raw step up to 1, 2, 5 or 10 times a power of ten. For 37 the magnitude is 10 and
    /// the residual is 3.7, which gives 50. For 200 the residual is exactly 2, so it stays 200.
    /// Zero, negative or NaN input gives 1.
    /// </summary>
    public static double NiceStep(double raw)
    {
        if (raw <= 0 || double.IsNaN(raw)) return 1;
        var magnitude = Math.Pow(10, Math.Floor(Math.Log10(raw)));
        var residual = raw / magnitude;
        var nice = residual <= 1 ? 1 : residual <= 2 ? 2 : residual <= 5 ? 5 : 10;
        return nice * magnitude;
    }

    public static void DrawValueGrid(DrawingContext context, Rect plot, double low, double high, Func<double, double> y)
    {
        // Aims for about one grid line per 40 pixels, with at least two intervals. For a range of
        // 1,000 on a 200 pixel plot the raw step is 1000 / 5 = 200, which is kept at 200.
        var step = NiceStep((high - low) / Math.Max(2, plot.Height / 40));
        // Starts at the first multiple of step at or above low, so labels land on round values.
        for (var v = Math.Ceiling(low / step) * step; v <= high; v += step)
        {
            // Rounding and adding half a pixel keeps one-pixel lines sharp instead of blurred
            // across two rows.
            var yy = Math.Round(y(v)) + 0.5;
            context.DrawLine(GridPen, new Point(plot.X, yy), new Point(plot.Right, yy));
            var label = Text(Sensitive.Apply(CompactNumber(v)),
                11, TextBrush);
            // Labels sit in the value axis to the right of the plot, vertically centered on their
            // line.
            context.DrawText(label, new Point(plot.Right + 6, yy - label.Height / 2));
        }
    }

    /// <summary>
    /// Switches to millions at 1,000,000 and to thousands at 10,000. For example, 2,500,000 gives
    /// "2.5M", 12,340 gives "12.3K" and 9,876.5 gives "9,876.5".
    /// </summary>
    public static string CompactNumber(double value)
    {
        var abs = Math.Abs(value);
        return abs >= 1_000_000
            ? (value / 1_000_000).ToString("0.##", CultureInfo.CurrentCulture) + "M"
            : abs >= 10_000
                ? (value / 1000).ToString("0.#", CultureInfo.CurrentCulture) + "K"
                : value.ToString("#,0.##", CultureInfo.CurrentCulture);
    }

    public static string Date(DateOnly date) => date.ToString("dd MMM", CultureInfo.CurrentCulture);
}
