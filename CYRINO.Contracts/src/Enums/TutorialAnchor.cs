/*
 * Tutorial anchors; None is zero, the default.
 */
namespace CYRINO.Contracts.Enums;

public enum TutorialAnchor
{
    None,
    Menu,
    Center,
    LeftDock,
    RightDock,
    ViewTabs,
    AddView,
    Connection,
}
