using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Notes;

/// <summary>
/// A plain-text notepad; each instance keeps its own note.
/// </summary>
public class NotesWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Notes;

    public WidgetCategory Category => WidgetCategory.Tools;

    /// <summary>
    /// The widget uses WidgetSourceMode.DefaultBroker.
    /// </summary>
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

    public string Title => "Notes";

    public string Icon => "M5,3H15L19,7V21H5Z M14,4V8H18 M8,11H16V12.5H8Z M8,14H16V15.5H8Z M8,17H13V18.5H8Z";

    /// <summary>
    /// No focus shortcut key is assigned to this widget.
    /// </summary>
    public Key? FocusKey => null;

    public Type ViewModelType => typeof(NotesViewModel);

    public Control CreateView() => new NotesView();

    /// <summary>
    /// Returns null because this panel has no custom title control.
    /// </summary>
    public Control? CreateTitle() => null;
}
