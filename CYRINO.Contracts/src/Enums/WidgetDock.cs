/*
 * Where a widget sits: a dock side or Floating; Center is the default.
 */
namespace CYRINO.Contracts.Enums;

public enum WidgetDock
{
    Center,
    Left,
    Right,
    Bottom,
    Floating,
}
