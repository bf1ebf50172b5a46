using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Messages;

/// <summary>
/// The app's message log in the workspace.
/// </summary>
public class MessagesWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Messages;
    public WidgetCategory Category => WidgetCategory.Tools;
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;
    public string Title => "Messages";
    /// <summary>
    /// SVG path data for the icon: a speech bubble with a tail at the lower left and two text bars,
    /// the second shorter.
    /// </summary>
    public string Icon => "M4,3H20A2,2 0 0 1 22,5V15A2,2 0 0 1 20,17H8L3,21V5A2,2 0 0 1 4,3Z M7,8V10H17V8Z M7,12V14H14V12Z";
    /// <summary>
    /// M moves focus to this widget.
    /// </summary>
    public Key? FocusKey => Key.M;
    public Type ViewModelType => typeof(MessagesViewModel);
    public Control CreateView() => new MessagesView();
    public Control? CreateTitle() => null;
}
