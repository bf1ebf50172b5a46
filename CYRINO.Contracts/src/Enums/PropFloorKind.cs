/*
 * Prop floor kinds, Day or Max; Day is the zero default.
 */
namespace CYRINO.Contracts.Enums;

public enum PropFloorKind
{
    Day,
    Max,
}
