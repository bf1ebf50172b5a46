/*
 * Edges where a dragged item can be dropped; Center is the default.
 */
namespace CYRINO.Contracts.Enums;

public enum DropEdge
{
    Center,
    Left,
    Right,
    Top,
    Bottom,
}
