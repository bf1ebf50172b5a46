/*
 * Registers the heatmap as a workspace widget that needs broker snapshot support, accepts more
 * than one source, and pairs HeatmapViewModel with HeatmapView, with no custom title control.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.Contracts.Enums;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.Heatmap;

public class HeatmapWidget : IWidgetDefinition
{
	public WorkspaceTool Tool => WorkspaceTool.Heatmap;
	public WidgetCategory Category => WidgetCategory.Ibkr;
	public WidgetSourceMode SourceMode => WidgetSourceMode.Multiple;
	public BrokerCapabilities RequiredCapabilities => BrokerCapabilities.Snapshots;

	public string Title => "Heatmap";
	public string Icon => "M3,3H13V13H3Z M14,3H21V8H14Z M14,9H21V13H14Z M3,14H9V21H3Z M10,14H16V21H10Z M17,14H21V21H17Z";
	public Key? FocusKey => Key.H;

	public Type ViewModelType => typeof(HeatmapViewModel);

	public Control CreateView() => new HeatmapView();

	public Control? CreateTitle() => null;
}
