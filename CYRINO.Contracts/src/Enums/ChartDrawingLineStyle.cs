/*
 * Stroke pattern of a drawing line; Solid is the default.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartDrawingLineStyle
{
    Solid,
    Dash,
    Dot,
}
