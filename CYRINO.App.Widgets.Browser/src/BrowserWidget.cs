using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Browser;

/// <summary>
/// Hosts a web browser within the workspace.
/// </summary>
public class BrowserWidget : IWidgetDefinition
{
    /// <inheritdoc />
    public WorkspaceTool Tool => WorkspaceTool.Browser;

    /// <inheritdoc />
    public string Title => "Browser";

    /// <inheritdoc />
    public string Icon => "M2,12A10,10 0 1 0 22,12A10,10 0 1 0 2,12Z "
        + "M4,12A8,8 0 1 0 20,12A8,8 0 1 0 4,12Z M8,12A4,8 0 1 0 16,12A4,8 0 1 0 8,12Z "
        + "M9.8,12A2.2,8 0 1 0 14.2,12A2.2,8 0 1 0 9.8,12Z M4,11H20V13H4Z";

    /// <inheritdoc />
    public WidgetCategory Category => WidgetCategory.Tools;

    /// <inheritdoc />
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

    /// <inheritdoc />
    public Key? FocusKey => Key.U;

    /// <inheritdoc />
    public Type ViewModelType => typeof(BrowserViewModel);

    /// <inheritdoc />
    public Control CreateView() => new BrowserView();

    /// <inheritdoc />
    public Control? CreateTitle() => null;
}
