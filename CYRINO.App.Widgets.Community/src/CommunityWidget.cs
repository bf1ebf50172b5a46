/*
 * Describes the Community tool as a single-source widget in the Tools category, giving its title,
 * icon path data and focus key, building a new view on each CreateView call, and naming its view
 * model type without constructing it.
 */
using System;
using CYRINO.App.Workspace;
using Avalonia.Controls;
using CYRINO.Contracts.Enums;
using Avalonia.Input;

namespace CYRINO.App.Widgets.Community;

public class CommunityWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Community;

    public WidgetCategory Category => WidgetCategory.Tools;

    public WidgetSourceMode SourceMode => WidgetSourceMode.Single;

    public string Title => "Community";

    public string Icon => "M3,3H15A2,2 0 0 1 17,5V12A2,2 0 0 1 15,14H8L4,17V14H3A2,2 0 0 1 1,12V5A2,2 0 0 1 3,3Z M19,7H21A2,2 0 0 1 23,9V16A2,2 0 0 1 21,18H20V21L16,18H10A2,2 0 0 1 8,16H15A4,4 0 0 0 19,12Z";

    public Key? FocusKey => Key.Q;

    public Type ViewModelType => typeof(CommunityViewModel);

    public Control CreateView() => new CommunityView();

    /// <summary>
    /// Returns no title control for this widget.
    /// </summary>
    public Control? CreateTitle() => null;
}
