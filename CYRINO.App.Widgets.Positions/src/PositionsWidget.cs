/*
 * Describes the Positions widget to the workspace through fixed metadata (tool, category, source
 * mode, title, icon, focus key) and the view model type, plus factories for its controls; it
 * supplies no custom title control.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Positions;

public class PositionsWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.Positions;
    public WidgetCategory Category => WidgetCategory.Ibkr;
    public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;
    public string Title => "Positions";
    public string Icon => "M12,1L22,6L12,11L2,6Z M2,10L12,15L22,10V12L12,17L2,12Z M2,15L12,20L22,15V17L12,22L2,17Z";
    public Key? FocusKey => Key.P;
    public Type ViewModelType => typeof(PositionsViewModel);

    /// <summary>
    /// Each call builds a new view instance; nothing is cached here.
    /// </summary>
    public Control CreateView() => new PositionsView();

    public Control? CreateTitle() => null;
}
