/*
 * Registers the executions widget with the workspace: its tool, Ibkr category, default-broker
 * source, title, icon path, E focus key and view model type. CreateView returns a new view on each
 * call, and CreateTitle returns null so the widget has no custom title.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Executions;

public class ExecutionsWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Executions;
    public WidgetCategory Category => WidgetCategory.Ibkr;
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;
    public string Title => "Executions";
    public string Icon => "M13,2L4,14H11L10,22L20,9H13Z";
    public Key? FocusKey => Key.E;
    public Type ViewModelType => typeof(ExecutionsViewModel);

    public Control CreateView()
    {
        return new ExecutionsView();
    }

    public Control? CreateTitle()
    {
        return null;
    }
}
