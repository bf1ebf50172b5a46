/*
 * Fourteen tutorial steps in order, from Welcome (0) to Finish (13).
 */
namespace CYRINO.Contracts.Enums;

public enum TutorialStep
{
    Welcome,
    Menu,
    AddWidget,
    WidgetFrame,
    Docks,
    Split,
    Views,
    Floating,
    Windows,
    LinkGroups,
    ChartTemplates,
    Layout,
    StatusBar,
    Finish,
}
