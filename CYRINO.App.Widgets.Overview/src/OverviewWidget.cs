/*
 * Describes the Overview tool as a mixed-category, single-source workspace widget, supplying its
 * title, icon, focus key, view model type, view and title control.
 */
using CYRINO.App.Controls;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;
using Avalonia.Controls;
using Avalonia.Input;

namespace CYRINO.App.Widgets.Overview;

public class OverviewWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Overview;
    public WidgetCategory Category => WidgetCategory.Mixed;
    public WidgetSourceMode SourceMode => WidgetSourceMode.Single;
    public string Title => "Overview";
    public string Icon => "M4,3H20V21H4Z M6,5V19H18V5Z M8,7H16V9H8Z M8,11H16V12.5H8Z M8,14H14V15.5H8Z";
    public Key? FocusKey => Key.I;
    public Type? ViewModelType => typeof(OverviewViewModel);

    /// <summary>
    /// Each call builds a new view instance rather than returning a shared one.
    /// </summary>
    public Control CreateView() => new OverviewView();
    public Control? CreateTitle() => new TickerTitle { CommitOnLostFocus = true };
}
