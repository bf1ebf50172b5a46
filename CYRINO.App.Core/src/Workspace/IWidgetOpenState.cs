/*
 * Lets a widget be told whether it is currently open or closed.
 */
namespace CYRINO.App.Workspace;

public interface IWidgetOpenState
{
    void SetOpen(bool isOpen);
}
