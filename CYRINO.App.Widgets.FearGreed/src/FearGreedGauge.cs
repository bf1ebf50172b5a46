using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using System.Globalization;

namespace CYRINO.App.Widgets.FearGreed;

/// <summary>
/// A semicircular fear-and-greed dial: five colored segments, a needle, and the score with its
/// band name underneath.
/// </summary>
public class FearGreedGauge : Control
{
    /// <summary>0–100, or null when there is no reading yet.</summary>
    public static readonly StyledProperty<double?> ScoreProperty =
        AvaloniaProperty.Register<FearGreedGauge, double?>(nameof(Score));

    const double Padding = 8;
    const double LabelHeight = 46;                 // score + band name, below the dial
    const double BandGap = 1.2;                    // sweep kept between neighboring bands

    static readonly IBrush NeedleBrush = new ImmutableSolidColorBrush(Color.Parse("#E6E9EF"));
    static readonly IBrush ScaleTextBrush = new ImmutableSolidColorBrush(Color.Parse("#8A919E"));
    static readonly Typeface BoldFace = new(Typeface.Default.FontFamily, FontStyle.Normal, FontWeight.SemiBold);

    // The five bands, each with its own sweep; the gaps between them are the BandGap sweeps.
    static readonly (FearGreedBand Band, double From, double To)[] Bands =
    {
        (FearGreedBand.ExtremeFear, 0, 24.5),
        (FearGreedBand.Fear, 24.5, 44.5),
        (FearGreedBand.Neutral, 44.5, 55.5),
        (FearGreedBand.Greed, 55.5, 75.5),
        (FearGreedBand.ExtremeGreed, 75.5, 100)
    };

    /// <summary>
    /// Any change to Score invalidates the visual, so the needle and text redraw.
    /// </summary>
    static FearGreedGauge() =>
        AffectsRender<FearGreedGauge>(ScoreProperty);

    /// <inheritdoc cref="ScoreProperty"/>
    public double? Score
    {
        get => GetValue(ScoreProperty);
        set => SetValue(ScoreProperty, value);
    }

    /// <inheritdoc />
    protected override Size MeasureOverride(Size availableSize) =>
        new(double.IsInfinity(availableSize.Width) ? 260 : availableSize.Width,
            double.IsInfinity(availableSize.Height) ? 170
                : Math.Min(availableSize.Height, 200));

    /// <inheritdoc />
    public override void Render(DrawingContext context)
    {
        var width = Bounds.Width;
        var height = Bounds.Height;

        // The dial is a half-disc above its center: the radius is the smaller of the
        // width-limited and height-limited radius.
        var radius = Math.Min((width - 2 * Padding) / 2, height - Padding - LabelHeight);
        // Below this radius, bands, scale labels and text would overlap or collapse, so nothing is
        // drawn.
        if (radius < 20) return;

        var center = new Point(width / 2, Padding + radius);

        // 1. The five bands, each its own arc with a flat end-cap; the BandGap sweeps between them stay
        //    bare, which yields the "segmented dial" read.
        var thickness = Math.Max(6, radius * 0.17);
        // A pen stroke is centered on its path, so the arc is pulled in by half the thickness to
        // keep the outer edge at radius.
        var arcRadius = radius - thickness / 2;
        foreach (var (band, from, to) in Bands)
        {
            var pen = new Pen(FearGreedBrushes.Get(band), thickness);
            context.DrawGeometry(null, pen,
                Arc(center, arcRadius, from, to, from == 0 ? 0 : BandGap / 2, to == 100 ? 0 : BandGap / 2));
        }

        // Scale labels just below the two ends of the arc.
        var low = Text("0", 10, ScaleTextBrush, false);
        // Each scale label is centered under its arc end, sitting just below the center line.
        context.DrawText(low, new Point(center.X - arcRadius - low.Width / 2, center.Y + 2));
        var high = Text("100", 10, ScaleTextBrush, false);
        context.DrawText(high, new Point(center.X + arcRadius - high.Width / 2, center.Y + 2));

        // 2. The needle: from the center outward to near the dial's inner edge, pointing at the score.
        if (Score is { } score)
        {
            // Clamping keeps the needle on the dial when the score falls outside 0–100. The length
            // stops 4 px short of the inner edge of the band stroke.
            var end = PointAt(center, arcRadius - thickness / 2 - 4, Math.Clamp(score, 0, 100));
            context.DrawLine(new Pen(NeedleBrush, 3, null, PenLineCap.Round), center, end);
        }
        context.DrawEllipse(NeedleBrush, null, center, 5, 5);

        // 3. The score (or a dash while empty) and the band name underneath the hub.
        var readingBand = Score is { } value ? CYRINO.Contracts.Helpers.FearGreedHelpers.GetBand(value) : (FearGreedBand?)null;
        // Rounding and culture formatting match how the score is shown elsewhere, and the dash
        // stands in when there is no reading.
        var scoreText = Text(Score is { } v ? CYRINO.Contracts.Helpers.FearGreedHelpers.Round(v).ToString(CultureInfo.CurrentCulture) : "—", 26, NeedleBrush, bold: true);
        context.DrawText(scoreText, new Point(center.X - scoreText.Width / 2, center.Y + 6));

        // With no reading the brush lookup gets null, and the placeholder text takes whatever
        // brush that returns.
        var name = Text(readingBand is { } b ? CYRINO.Contracts.Helpers.FearGreedHelpers.GetBandName(b) : "No reading", 13, FearGreedBrushes.Get(readingBand), bold: true);
        context.DrawText(name, new Point(center.X - name.Width / 2, center.Y + 6 + scoreText.Height));
    }

    // A score maps to a point on the upper half-circle: 0 on the left, 50 straight up, 100 on the right.
    static Point PointAt(Point center, double radius, double score)
    {
        // Score 0 gives theta = π (left), 50 gives π/2 (up), 100 gives 0 (right). Y is subtracted
        // because screen Y grows downward, which keeps the point above the center.
        var theta = Math.PI * (1 - score / 100);        // 0 = left, 100 = right, the way the gauge reads
        return new Point(center.X + radius * Math.Cos(theta), center.Y - radius * Math.Sin(theta));
    }

    // The arc from one score to another, with its ends trimmed by gapFrom/gapTo degrees.
    static StreamGeometry Arc(Point center, double radius, double from, double to, double gapFrom, double gapTo)
    {
        // gapFrom/gapTo are in degrees; the half-circle spans 180° for 100 points, so dividing by
        // 1.8 turns degrees into score units. Example: a 0.6° half-gap trims 0.333 points from
        // each end.
        var start = PointAt(center, radius, from + gapFrom / 1.8);
        var end = PointAt(center, radius, to - gapTo / 1.8);
        var geometry = new StreamGeometry();
        using var sg = geometry.Open();
        sg.BeginFigure(start, isFilled: false);
        // Start lies left of end and the short arc is taken, so a clockwise sweep on screen runs
        // over the top of the circle and not beneath the center.
        sg.ArcTo(end, new Size(radius, radius), 0, false, SweepDirection.Clockwise, true);
        sg.EndFigure(isClosed: false);
        return geometry;
    }

    static FormattedText Text(string text, double size, IBrush brush, bool bold) =>
        new(text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
            bold ? BoldFace : Typeface.Default, size, brush);
}
