/*
 * Where an indicator marker is placed; AboveBar is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorMarkerPosition
{
    AboveBar,
    BelowBar,
    AtValue,
}
