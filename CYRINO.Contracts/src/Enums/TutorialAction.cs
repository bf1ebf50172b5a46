/*
 * Tutorial actions; None is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum TutorialAction
{
    None,
    WidgetAdded,
    WidgetDocked,
    CenterSplit,
    ViewAdded,
    WidgetFloated,
    WindowOpened,
}
