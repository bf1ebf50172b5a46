/*
 * Indicator line styles; Solid is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorLineStyle
{
    Solid,
    Dashed,
    Dotted,
}
