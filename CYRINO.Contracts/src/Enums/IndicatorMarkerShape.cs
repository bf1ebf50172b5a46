/*
 * Indicator marker shapes; Circle is zero and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum IndicatorMarkerShape
{
    Circle,
    Cross,
    Arrow,
    Label,
    LabelBelow,
}
