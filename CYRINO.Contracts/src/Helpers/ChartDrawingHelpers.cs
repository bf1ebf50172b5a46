using System.Globalization;
using System.Text.RegularExpressions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.ChartDrawings;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Helpers used to draw and edit chart drawings.
/// </summary>
public static partial class ChartDrawingHelpers
{
    /// <summary>
    /// Gets the instrument identifier of a drawing.
    /// </summary>
    public static string GetInstrumentId(this ChartDrawingEntity drawing) =>
        ContractHelpers.GetInstrumentId(drawing.Broker, drawing.ConId, drawing.InstrumentKey);

    /// <summary>
    /// Gets the instrument identifier of a drawing.
    /// </summary>
    public static string GetInstrumentId(this ChartDrawingDto drawing) =>
        ContractHelpers.GetInstrumentId(drawing.Broker, drawing.ConId, drawing.InstrumentKey);

    /// <summary>
    /// Gets the instrument identifier of a drawing.
    /// </summary>
    public static string GetInstrumentId(this CreateChartDrawingRequest request) =>
        ContractHelpers.GetInstrumentId(request.Broker, request.ConId, request.InstrumentKey);

    /// <summary>
    /// Gets the number of points a drawing kind uses. Zero when the count is not fixed.
    /// </summary>
    public static int GetPointCount(ChartDrawingKind kind) => kind switch
    {
        ChartDrawingKind.HorizontalLine or ChartDrawingKind.HorizontalRay
            or ChartDrawingKind.VerticalLine or ChartDrawingKind.Text => 1,
        ChartDrawingKind.ParallelChannel or ChartDrawingKind.Triangle
            or ChartDrawingKind.FibExtension => 3,
        ChartDrawingKind.Brush => 0,
        _ => 2,
    };

    /// <summary>
    /// Checks whether the given point count is valid for the given kind.
    /// </summary>
    public static bool HasValidPointCount(this ChartDrawingKind kind, int count)
    {
        var expected = GetPointCount(kind);
        // A zero count marks a free-drawn kind, which needs at least a segment and at most as many
        // points as SimplifyStroke keeps.
        return expected == 0 ? count is >= 2 and <= 2000 : count == expected;
    }

    /// <summary>
    /// Checks whether the kind anchors to bars. Brush strokes are free-drawn and do not.
    /// </summary>
    public static bool SnapsToBars(ChartDrawingKind kind) => kind != ChartDrawingKind.Brush;

    /// <summary>
    /// Converts a time to a bar position, using fractional bars between bars.
    /// </summary>
    public static double GetBarPosition(IReadOnlyList<BarDto> bars, DateTimeOffset time, TimeSpan barLength)
    {
        if (bars.Count == 0)
        {
            return 0;
        }

        // Outside the bar range there is no neighbour gap, so the nominal length extrapolates; at
        // least one tick avoids division by zero for a zero bar length.
        double step = Math.Max(1, barLength.Ticks);
        var first = bars[0].Time;
        var last = bars[^1].Time;
        if (time <= first)
        {
            // Times before the first bar give negative positions, e.g. two bar lengths earlier
            // gives -2.
            return (time - first).Ticks / step;
        }

        if (time >= last)
        {
            // Example: ten bars, time one and a half bar lengths after the last one gives 9 + 1.5
            // = 10.5.
            return (bars.Count - 1) + ((time - last).Ticks / step);
        }

        // The bars, especially daily and weekly ones, are separated by irregular market closings.
        // Dividing the difference from the first bar by the nominal length would place a drawing
        // bars away as soon as a weekend, an exchange closing, a holiday, or missing data appears.
        var lower = 0;
        var upper = bars.Count - 1;
        // Binary search keeps bars[lower].Time <= time < bars[upper].Time; the early returns
        // guarantee time lies strictly between the first and last bar, so the loop needs at least
        // two bars and ends with upper == lower + 1.
        while (upper - lower > 1)
        {
            var middle = (lower + upper) / 2;
            if (bars[middle].Time <= time)
            {
                lower = middle;
            }
            else
            {
                upper = middle;
            }
        }

        // The fraction uses the actual gap between the two neighbouring bars, not the nominal bar
        // length. Example: bars at Friday and Monday with a time on Saturday noon gives lower +
        // 1.5/3 = lower + 0.5.
        var span = (bars[upper].Time - bars[lower].Time).Ticks;
        // Duplicate bar times give a zero span; the position then snaps to the lower bar instead
        // of dividing by zero.
        var fraction = span <= 0 ? 0 : (time - bars[lower].Time).Ticks / (double)span;
        return lower + fraction;
    }

    /// <summary>
    /// Converts a fractional bar position to a time.
    /// </summary>
    public static DateTimeOffset GetTimeAt(IReadOnlyList<BarDto> bars, double position, TimeSpan barLength)
    {
        // A NaN or infinite position cannot be converted to ticks, so it falls back to the last
        // bar time, or the default value when there are no bars.
        if (bars.Count == 0 || !double.IsFinite(position))
        {
            return bars.Count > 0 ? bars[^1].Time : default;
        }

        var step = Math.Max(1, barLength.Ticks);
        if (position <= 0)
        {
            return bars[0].Time.AddTicks((long)Math.Round(position * step));
        }

        // This is the exact inverse of GetBarPosition: beyond either end it extrapolates with the
        // nominal length, and inside it interpolates with the real gap of the surrounding bars, so
        // converting back and forth keeps a point on the same time.
        if (position >= bars.Count - 1)
        {
            return bars[^1].Time.AddTicks((long)Math.Round(((position - (bars.Count - 1)) * step)));
        }

        // Position is strictly between 0 and Count - 1 here, so index + 1 is always a valid bar.
        var index = (int)Math.Floor(position);
        var span = (bars[index + 1].Time - bars[index].Time).Ticks;
        return bars[index].Time.AddTicks((long)Math.Round((position - index) * span));
    }

    /// <summary>
    /// Gets the price of a fibonacci retracement level, with the level as a fraction.
    /// </summary>
    public static double GetFibRetracementPrice(double first, double second, double level) =>
        second + ((first - second) * level);

    /// <summary>
    /// Gets the price of a fibonacci extension level, with the level as a fraction.
    /// </summary>
    public static double GetFibExtensionPrice(double first, double second, double third, double level) =>
        third + ((second - first) * level);

    /// <summary>
    /// Gets the label of the price range between two prices.
    /// </summary>
    public static string GetPriceRangeLabel(double from, double to, int decimals, IFormatProvider? culture = null)
    {
        culture ??= CultureInfo.CurrentCulture;
        var difference = to - from;
        // A negative difference already carries its minus sign from the formatter, so only a
        // positive one gets an explicit plus; zero gets no sign.
        var sign = difference > 0 ? "+" : string.Empty;
        var label = sign + difference.ToString("N" + decimals, culture);
        // The percentage is relative to the starting price and is left out when that price is
        // zero. Example: 100 to 110 with two decimals gives "+10.00 (+10.00%)".
        if (from != 0)
        {
            label += $" ({sign}{(difference / Math.Abs(from) * 100).ToString("N2", culture)}%)";
        }

        return label;
    }

    /// <summary>
    /// Gets the label of the date range between two points.
    /// </summary>
    public static string GetDateRangeLabel(double fromPosition, double toPosition, DateTimeOffset from, DateTimeOffset to)
    {
        // The bar count is rounded from fractional positions and keeps its sign, while the
        // duration is shown as a magnitude with its own sign.
        var bars = (int)Math.Round(toPosition - fromPosition);
        var duration = to - from;
        var sign = duration < TimeSpan.Zero ? "-" : string.Empty;
        return $"{bars} {(Math.Abs(bars) == 1 ? "bar" : "bars")}, {sign}{FormatDuration(duration.Duration())}";
    }

    /// <summary>
    /// Formats a duration in a compact form.
    /// </summary>
    public static string FormatDuration(TimeSpan duration)
    {
        duration = duration.Duration();
        // Only the two largest units are shown, so seconds are dropped above a minute. Example: 1
        // day 3 hours 20 minutes gives "1d 3h"; 90 seconds gives "1m".
        return duration.TotalDays >= 1
            ? duration.Hours > 0 ? $"{(int)duration.TotalDays}d {duration.Hours}h" : $"{(int)duration.TotalDays}d"
            : duration.TotalHours >= 1
                ? duration.Minutes > 0 ? $"{duration.Hours}h {duration.Minutes}m" : $"{duration.Hours}h"
                : duration.TotalMinutes >= 1 ? $"{duration.Minutes}m" : $"{duration.Seconds}s";
    }

    /// <summary>
    /// Gets the distance between a point and a segment, in pixels.
    /// </summary>
    public static double DistanceToSegment((double X, double Y) point, (double X, double Y) a, (double X, double Y) b)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        var length = (dx * dx) + (dy * dy);
        // t is the projection of the point on the segment, clamped to the ends; a zero-length
        // segment measures the distance to its single point.
        var t = length > 0 ? Math.Clamp((((point.X - a.X) * dx) + ((point.Y - a.Y) * dy)) / length, 0, 1) : 0;
        var x = a.X + (t * dx) - point.X;
        var y = a.Y + (t * dy) - point.Y;
        return Math.Sqrt((x * x) + (y * y));
    }

    /// <summary>
    /// Clips a line to the chart bounds, optionally extending it forward or backward.
    /// </summary>
    /// <param name="a">The first point of the line.</param>
    /// <param name="b">The second point of the line.</param>
    /// <param name="extendBack">Whether the line extends beyond the first point.</param>
    /// <param name="extendForward">Whether the line extends beyond the second point.</param>
    /// <param name="bounds">The chart bounds as left, top, right and bottom positions.</param>
    /// <returns>The clipped segment, or null when the line does not cross the bounds.</returns>
    public static ((double X, double Y) A, (double X, double Y) B)? ClipLine((double X, double Y) a, (double X, double Y) b,
        bool extendBack, bool extendForward, (double Left, double Top, double Right, double Bottom) bounds)
    {
        var dx = b.X - a.X;
        var dy = b.Y - a.Y;
        // A degenerate line has no direction to extend or clip along, so its point is returned
        // unchanged even when it lies outside the bounds.
        if (Math.Abs(dx) < 1e-9 && Math.Abs(dy) < 1e-9)
        {
            return (a, a);
        }

        // Liang–Barsky clipping: the segment is a + t·(b - a), with t limited to [0, 1] unless an
        // extension opens one side to infinity.
        var back = extendBack ? double.NegativeInfinity : 0d;
        var forward = extendForward ? double.PositiveInfinity : 1d;
        var edges = new[] { (-dx, a.X - bounds.Left), (dx, bounds.Right - a.X), (-dy, a.Y - bounds.Top), (dy, bounds.Bottom - a.Y) };
        foreach (var (p, q) in edges)
        {
            // A line parallel to an edge is rejected only when it lies outside that edge;
            // otherwise that edge imposes no limit.
            if (Math.Abs(p) < 1e-12)
            {
                if (q < 0)
                {
                    return null;
                }
            }
            else
            {
                var t = q / p;
                // Edges the line enters through raise the lower limit; edges it leaves through
                // lower the upper limit.
                if (p < 0)
                {
                    back = Math.Max(back, t);
                }
                else
                {
                    forward = Math.Min(forward, t);
                }
            }
        }

        // An empty interval means the line misses the bounds; an infinite limit can only remain
        // when no edge bounded it.
        if (back > forward || double.IsInfinity(back) || double.IsInfinity(forward))
        {
            return null;
        }

        return ((a.X + (back * dx), a.Y + (back * dy)), (a.X + (forward * dx), a.Y + (forward * dy)));
    }

    /// <summary>
    /// Gets the segment drawn for a line kind, clipped to the chart bounds.
    /// </summary>
    public static ((double X, double Y) A, (double X, double Y) B)? GetLine(ChartDrawingKind kind,
        (double X, double Y) a, (double X, double Y) b, (double Left, double Top, double Right, double Bottom) bounds) =>
        kind switch
        {
            ChartDrawingKind.Ray => ClipLine(a, b, false, true, bounds),
            ChartDrawingKind.ExtendedLine => ClipLine(a, b, true, true, bounds),
            _ => (a, b),
        };

    /// <summary>
    /// Gets the two points of an arrow head, given the start and the tip.
    /// </summary>
    public static ((double X, double Y) A, (double X, double Y) B) GetArrowHead((double X, double Y) from, (double X, double Y) to, double size)
    {
        var angle = Math.Atan2(to.Y - from.Y, to.X - from.X);
        // Each side of the head leans back from the shaft by a seventh of a half turn, so the head
        // opens about 51 degrees in all.
        const double Spread = Math.PI / 7;
        return ((to.X - (size * Math.Cos(angle - Spread)), to.Y - (size * Math.Sin(angle - Spread))),
            (to.X - (size * Math.Cos(angle + Spread)), to.Y - (size * Math.Sin(angle + Spread))));
    }

    /// <summary>
    /// Gets the parallel offset of a channel from its base line to the line through a third point.
    /// </summary>
    public static double GetChannelOffset((double X, double Y) a, (double X, double Y) b, (double X, double Y) through)
    {
        // The offset is the vertical distance from the third point to the base line at the third
        // point's x; for a vertical base line the first point's height is used instead.
        var slope = Math.Abs(b.X - a.X) < 1e-9 ? a.Y : a.Y + ((b.Y - a.Y) * (through.X - a.X) / (b.X - a.X));
        return through.Y - slope;
    }

    /// <summary>
    /// Gets the horizontal span of the levels of a fibonacci extension, as the start and end pixels.
    /// </summary>
    public static (double From, double To) GetFibExtensionSpan((double X, double Y) first, (double X, double Y) second, (double X, double Y) third) =>
        (third.X, third.X + Math.Max(Math.Abs(second.X - first.X), 40));

    /// <summary>
    /// Checks whether a point is inside a triangle.
    /// </summary>
    public static bool IsInsideTriangle((double X, double Y) point, (double X, double Y) a, (double X, double Y) b, (double X, double Y) c)
    {
        static double Sign((double X, double Y) p, (double X, double Y) q, (double X, double Y) r) =>
            (q.X - p.X) * (r.Y - p.Y) - (q.Y - p.Y) * (r.X - p.X);

        var s1 = Sign(point, a, b);
        var s2 = Sign(point, b, c);
        var s3 = Sign(point, c, a);
        // The point is inside, or on an edge, when all three cross products share a sign or are
        // zero; it is out when both signs appear, whatever the winding order.
        var hasNegative = s1 < 0 || s2 < 0 || s3 < 0;
        var hasPositive = s1 > 0 || s2 > 0 || s3 > 0;
        return !(hasNegative && hasPositive);
    }

    /// <summary>
    /// Checks whether a point is inside an ellipse bounded by the rectangle of two points.
    /// </summary>
    public static bool IsInsideEllipse((double X, double Y) point, (double X, double Y) a, (double X, double Y) b, double tolerance)
    {
        // The tolerance enlarges both radii, so a zero-sized ellipse is still hit within the
        // tolerance of its centre.
        var rx = (Math.Abs(b.X - a.X) / 2) + tolerance;
        var ry = (Math.Abs(b.Y - a.Y) / 2) + tolerance;
        var x = (point.X - ((a.X + b.X) / 2)) / rx;
        var y = (point.Y - ((a.Y + b.Y) / 2)) / ry;
        return (x * x) + (y * y) <= 1;
    }

    /// <summary>
    /// Checks whether a point is inside the rectangle of two points.
    /// </summary>
    public static bool IsInsideBox((double X, double Y) point, (double X, double Y) a, (double X, double Y) b, double tolerance) =>
        point.X >= Math.Min(a.X, b.X) - tolerance && point.X <= Math.Max(a.X, b.X) + tolerance &&
        point.Y >= Math.Min(a.Y, b.Y) - tolerance && point.Y <= Math.Max(a.Y, b.Y) + tolerance;

    /// <summary>
    /// Checks whether a point, in chart pixels, hits a drawing of the given kind.
    /// </summary>
    public static bool HitTest(ChartDrawingKind kind, IReadOnlyList<(double X, double Y)> points, (double X, double Y) point,
        (double Left, double Top, double Right, double Bottom) bounds, double tolerance, IReadOnlyList<double>? fibLevels = null)
    {
        if (points.Count == 0)
        {
            return false;
        }

        var a = points[0];
        switch (kind)
        {
            // Kinds that need only one point are settled before the two-point check below.
            case ChartDrawingKind.HorizontalLine:
                return Math.Abs(point.Y - a.Y) <= tolerance && point.X >= bounds.Left && point.X <= bounds.Right;
            case ChartDrawingKind.HorizontalRay:
                return Math.Abs(point.Y - a.Y) <= tolerance && point.X >= a.X - tolerance && point.X <= bounds.Right;
            case ChartDrawingKind.VerticalLine:
                return Math.Abs(point.X - a.X) <= tolerance && point.Y >= bounds.Top && point.Y <= bounds.Bottom;
            // Text is never hit by this test.
            case ChartDrawingKind.Text:
                return false;
            case ChartDrawingKind.Brush:
            {
                for (var index = 1; index < points.Count; index++)
                {
                    if (DistanceToSegment(point, points[index - 1], points[index]) <= tolerance)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        // Kinds from here on need a second point; without one nothing is hit.
        if (points.Count < 2)
        {
            return false;
        }

        var b = points[1];
        switch (kind)
        {
            case ChartDrawingKind.TrendLine:
            case ChartDrawingKind.Ray:
            case ChartDrawingKind.ExtendedLine:
            case ChartDrawingKind.Arrow:
            {
                // A null line means the clipped ray or extended line is outside the bounds.
                var line = GetLine(kind, a, b, bounds);
                return line is { } l && DistanceToSegment(point, l.A, l.B) <= tolerance;
            }
            case ChartDrawingKind.Rectangle:
            case ChartDrawingKind.PriceRange:
            case ChartDrawingKind.DateRange:
                return IsInsideBox(point, a, b, tolerance);
            case ChartDrawingKind.Ellipse:
                return IsInsideEllipse(point, a, b, tolerance);
            case ChartDrawingKind.FibRetracement:
            {
                if (DistanceToSegment(point, a, b) <= tolerance)
                {
                    return true;
                }

                var left = Math.Min(a.X, b.X);
                var right = Math.Max(a.X, b.X);
                if (point.X < left - tolerance || point.X > right + tolerance)
                {
                    return false;
                }

                // Anywhere between the two anchor prices within the level span counts as a hit, so
                // the whole filled band can be grabbed, not only its level lines.
                if (point.Y >= Math.Min(a.Y, b.Y) && point.Y <= Math.Max(a.Y, b.Y))
                {
                    return true;
                }

                // The caller's levels replace the defaults; an empty list hits no level line.
                return (fibLevels ?? ChartDrawingConstants.FibRetracementLevels).Any(
                    level => Math.Abs(point.Y - GetFibRetracementPrice(a.Y, b.Y, level)) <= tolerance);
            }
        }

        // Two-point kinds not handled above, and three-point kinds with only two points, fall back
        // to the segment between the two points.
        if (points.Count < 3)
        {
            return DistanceToSegment(point, a, b) <= tolerance;
        }

        var c = points[2];
        switch (kind)
        {
            case ChartDrawingKind.ParallelChannel:
            {
                var offset = GetChannelOffset(a, b, c);
                var upperStart = (a.X, a.Y + offset);
                var upperEnd = (b.X, b.Y + offset);
                // The channel band is filled, so it is split into two triangles between the base
                // line and its offset copy.
                return DistanceToSegment(point, a, b) <= tolerance ||
                    DistanceToSegment(point, upperStart, upperEnd) <= tolerance ||
                    IsInsideTriangle(point, a, b, upperEnd) || IsInsideTriangle(point, a, upperEnd, upperStart);
            }
            case ChartDrawingKind.Triangle:
                return IsInsideTriangle(point, a, b, c) || DistanceToSegment(point, a, b) <= tolerance ||
                    DistanceToSegment(point, b, c) <= tolerance || DistanceToSegment(point, c, a) <= tolerance;
            case ChartDrawingKind.FibExtension:
            {
                if (DistanceToSegment(point, a, b) <= tolerance || DistanceToSegment(point, b, c) <= tolerance)
                {
                    return true;
                }

                var (from, to) = GetFibExtensionSpan(a, b, c);
                return point.X >= from - tolerance && point.X <= to + tolerance &&
                    (fibLevels ?? ChartDrawingConstants.FibExtensionLevels).Any(
                        level => Math.Abs(point.Y - GetFibExtensionPrice(a.Y, b.Y, c.Y, level)) <= tolerance);
            }
        }

        return false;
    }

    /// <summary>
    /// Gets the index of the anchor under a point, with the topmost anchor winning, or -1 when none is hit.
    /// </summary>
    public static int HitAnchor(IReadOnlyList<(double X, double Y)> anchors, (double X, double Y) point, double tolerance)
    {
        // Searching from the end lets a later anchor win over an earlier one that overlaps it.
        for (var index = anchors.Count - 1; index >= 0; index--)
        {
            var dx = anchors[index].X - point.X;
            var dy = anchors[index].Y - point.Y;
            if ((dx * dx) + (dy * dy) <= tolerance * tolerance)
            {
                return index;
            }
        }

        return -1;
    }

    /// <summary>
    /// Gets the indexes of the points the user can edit by dragging an anchor.
    /// </summary>
    public static IReadOnlyList<int> GetEditableAnchors(ChartDrawingKind kind, int pointCount) =>
        kind == ChartDrawingKind.Brush
            ? pointCount <= 1 ? [.. Enumerable.Range(0, pointCount)] : [0, pointCount - 1]
            : [.. Enumerable.Range(0, pointCount)];

    /// <summary>
    /// Simplifies a free-drawn stroke, removing points that are too close to one another and capping the count.
    /// </summary>
    public static List<(double X, double Y)> SimplifyStroke(IReadOnlyList<(double X, double Y)> points, double minStep)
    {
        var stroke = new List<(double X, double Y)>();
        for (var index = 0; index < points.Count; index++)
        {
            var point = points[index];
            // The first point is always kept, and the last one too unless the cap is reached, so
            // the stroke keeps both ends even when they are close together.
            if (stroke.Count > 0 && index < points.Count - 1)
            {
                var last = stroke[^1];
                var dx = point.X - last.X;
                var dy = point.Y - last.Y;
                if ((dx * dx) + (dy * dy) < minStep * minStep)
                {
                    continue;
                }
            }

            stroke.Add(point);
            // Matches the largest count HasValidPointCount accepts for a free-drawn kind.
            if (stroke.Count == 2000)
            {
                break;
            }
        }

        return stroke;
    }

    /// <summary>
    /// Gets the default style of a drawing kind.
    /// </summary>
    public static ChartDrawingStyleDto GetBuiltInStyle(this ChartDrawingKind kind) => new()
    {
        Color = kind == ChartDrawingKind.Text ? "#E6E8EB" : "#2962FF",
        LineStyle = ChartDrawingLineStyle.Solid,
        LineWidth = IsFib(kind) ? 1 : 1.5,
    };

    /// <summary>
    /// Checks whether the kind uses a line style and a line width.
    /// </summary>
    public static bool HasLineStyle(ChartDrawingKind kind) => kind != ChartDrawingKind.Text;

    /// <summary>
    /// Checks whether the kind uses a color.
    /// </summary>
    public static bool HasColor(ChartDrawingKind kind) => kind != ChartDrawingKind.PriceRange;

    /// <summary>
    /// Checks whether the kind is a fibonacci tool.
    /// </summary>
    public static bool IsFib(this ChartDrawingKind kind) =>
        kind is ChartDrawingKind.FibRetracement or ChartDrawingKind.FibExtension;

    /// <summary>
    /// Checks whether the color is a valid #RRGGBB or #RRGGBBAA hex string.
    /// </summary>
    public static bool IsValidColor(string? color) => color != null && HexColorRegex().IsMatch(color.Trim());

    /// <summary>
    /// Normalizes a valid color.
    /// </summary>
    public static string NormalizeColor(string color)
    {
        color = color.Trim().ToUpperInvariant();
        // A valid color may omit the '#', which is added so every stored color has the same form.
        return color.StartsWith('#') ? color : $"#{color}";
    }

    [GeneratedRegex("^#?([0-9A-Fa-f]{6}|[0-9A-Fa-f]{8})$")]
    private static partial Regex HexColorRegex();

    /// <summary>
    /// Checks whether a line width is valid.
    /// </summary>
    public static bool IsValidLineWidth(double width) =>
        double.IsFinite(width) && width >= 1 && width <= 4;

    /// <summary>
    /// Gets the default levels of a fibonacci kind.
    /// </summary>
    public static List<ChartDrawingFibLevelDto> GetDefaultFibLevels(ChartDrawingKind kind)
    {
        var values = kind switch
        {
            ChartDrawingKind.FibRetracement => ChartDrawingConstants.FibRetracementLevels,
            ChartDrawingKind.FibExtension => ChartDrawingConstants.FibExtensionLevels,
            _ => [],
        };
        // Colors cycle when there are more levels than colors.
        return values.Select((value, i) => new ChartDrawingFibLevelDto
        {
            Value = value,
            IsVisible = true,
            Color = ChartDrawingConstants.FibColors[i % ChartDrawingConstants.FibColors.Count],
        }).ToList();
    }

    /// <summary>
    /// Checks whether a fibonacci level value is valid.
    /// </summary>
    public static bool IsValidFibLevel(double value) =>
        double.IsFinite(value) && value is >= -10d and <= 10d;

    /// <summary>
    /// Checks whether a set of fibonacci levels has no duplicated value.
    /// </summary>
    public static bool HasUniqueFibLevels(IEnumerable<ChartDrawingFibLevelDto> levels)
    {
        var seen = new HashSet<double>();
        // Values are compared after rounding to six decimals, so values that differ only by
        // floating-point noise count as duplicates.
        return levels.All(x => seen.Add(Math.Round(x.Value, 6)));
    }

    /// <summary>
    /// Parses a fibonacci level typed by the user: 0.5, 50, 50%, or 161.8.
    /// </summary>
    public static bool TryParseFibLevel(string? text, out double value)
    {
        value = 0;
        if (string.IsNullOrWhiteSpace(text))
        {
            return false;
        }

        text = text.Trim();
        var percent = text.EndsWith('%');
        if (percent)
        {
            // With a percent sign the value is divided by 100; without one it is taken as typed,
            // so "50" stays 50 and is left to IsValidFibLevel.
            text = text[..^1].Trim();
        }

        // A comma is read as a decimal point in any culture, so thousands separators are not
        // accepted.
        if (!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
        {
            return false;
        }

        if (percent)
        {
            value /= 100;
        }

        // Overflowing input such as a huge exponent parses to infinity and is rejected here.
        return double.IsFinite(value);
    }

    /// <summary>
    /// Converts a style from a request to an entity.
    /// </summary>
    public static ChartDrawingStyleEntity ToEntity(this ChartDrawingStyleDto style) => new()
    {
        Color = NormalizeColor(style.Color),
        LineStyle = style.LineStyle,
        LineWidth = style.LineWidth,
    };

    /// <summary>
    /// Converts an entity style to a response.
    /// </summary>
    public static ChartDrawingStyleDto ToDto(this ChartDrawingStyleEntity style) => new()
    {
        Color = style.Color,
        LineStyle = style.LineStyle,
        LineWidth = style.LineWidth,
    };

    /// <summary>
    /// Converts fibonacci levels from a request to entities.
    /// </summary>
    public static List<ChartDrawingFibLevelEntity> ToEntities(this IEnumerable<ChartDrawingFibLevelDto> levels) => levels.Select(x => new ChartDrawingFibLevelEntity
    {
        Value = x.Value,
        IsVisible = x.IsVisible,
        Color = x.Color is { } c ? NormalizeColor(c) : null,
    }).ToList();

    /// <summary>
    /// Converts fibonacci level entities to responses.
    /// </summary>
    public static List<ChartDrawingFibLevelDto> ToDtos(IEnumerable<ChartDrawingFibLevelEntity> levels) => levels.Select(x => new ChartDrawingFibLevelDto
    {
        Value = x.Value,
        IsVisible = x.IsVisible,
        Color = x.Color,
    }).ToList();

    /// <summary>
    /// Gets the value that snaps to the nearest open, high, low, or close of the bar under the cursor.
    /// </summary>
    public static double GetMagnetPrice(IReadOnlyList<BarDto> bars, double barPosition, double price)
    {
        if (!double.IsFinite(barPosition))
        {
            return price;
        }

        // Rounding half up picks the nearest bar. Example: 2.4 gives bar 2 and 2.5 gives bar 3.
        var index = (int)Math.Floor(barPosition + 0.5);
        if (index < 0 || index >= bars.Count)
        {
            return price;
        }

        var bar = bars[index];
        var closest = bar.Open;
        foreach (var value in new[] { bar.High, bar.Low, bar.Close })
        {
            // A strict comparison keeps the earlier price on ties, in the order open, high, low,
            // close.
            if (Math.Abs(value - price) < Math.Abs(closest - price))
            {
                closest = value;
            }
        }

        return closest;
    }

    /// <summary>
    /// Moves a set of points by a number of bars and a price delta.
    /// </summary>
    public static List<ChartDrawingPointDto> OffsetPoints(IReadOnlyList<ChartDrawingPointDto> points,
        IReadOnlyList<BarDto> bars, TimeSpan barLength, double barShift, double priceShift) => points.Select(x => new ChartDrawingPointDto
        {
            Time = bars.Count > 0
                ? GetTimeAt(bars, GetBarPosition(bars, x.Time, barLength) + barShift, barLength)
                : x.Time + (barLength * barShift),
            Price = x.Price + priceShift,
        }).ToList();
}
