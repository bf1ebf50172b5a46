/*
 * Indicator plot kinds; Line is zero and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorPlotKind
{
    Line,
    Histogram,
    Band,
    Level,
    Markers,
}
