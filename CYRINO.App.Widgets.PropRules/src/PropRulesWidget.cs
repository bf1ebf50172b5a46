/*
 * Registers prop rules as a Tools workspace widget that allows multiple sources and is focused
 * with Key.L. It pairs PropRulesViewModel with a new PropRulesView, and CreateTitle returns null,
 * so no title control is supplied.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.PropRules;

public class PropRulesWidget : IWidgetDefinition
{
    public WorkspaceTool Tool => WorkspaceTool.PropRules;
    public WidgetCategory Category => WidgetCategory.Tools;
    public WidgetSourceMode SourceMode => WidgetSourceMode.Multiple;
    public string Title => "Prop rules";
    public string Icon => "M12,2L20,5V11C20,16 16.5,20.5 12,22C7.5,20.5 4,16 4,11V5Z M8,12L11,15L16,9";
    public Key? FocusKey => Key.L;
    public Type ViewModelType => typeof(PropRulesViewModel);
    public Control CreateView() => new PropRulesView();
    public Control? CreateTitle() => null;
}
