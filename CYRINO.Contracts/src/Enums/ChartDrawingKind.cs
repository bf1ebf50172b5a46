/*
 * Every chart drawing tool, from lines, rays and channels to Fibonacci tools, shapes, text, ranges
 * and icons; TrendLine is the default.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartDrawingKind
{
    TrendLine,
    Ray,
    ExtendedLine,
    HorizontalLine,
    HorizontalRay,
    VerticalLine,
    ParallelChannel,
    FibRetracement,
    FibExtension,
    Rectangle,
    Ellipse,
    Triangle,
    Arrow,
    Brush,
    Text,
    PriceRange,
    DateRange,
    PriceLine,
    InfoLine,
    RegressionChannel,
    Footprint,
    CustomIcon,
}
