/*
 * Registers the day trade performance widget with the workspace. It supplies the tool id, the Ibkr
 * category, default-broker sourcing, the title, icon path data and J as the focus key, and it
 * pairs DayTradePerformanceView with DayTradePerformanceViewModel.
 */
using Avalonia.Controls;
using Avalonia.Input;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.DayTradePerformance;

public class DayTradePerformanceWidget : IWidgetDefinition
{
	public WorkspaceTool Tool => WorkspaceTool.DayTradePerformance;

	public WidgetCategory Category => WidgetCategory.Ibkr;

	public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

	public string Title => "Day trade performance";

	public string Icon =>
		"M12,2A10,10 0 1,1 12,22A10,10 0 1,1 12,2Z " +
		"M12,4A8,8 0 1,1 12,20A8,8 0 1,1 12,4Z " +
		"M11,6H13V11.4L16.6,13.5L15.6,15.2L11,12.6Z";

	public Key? FocusKey => Key.J;

	public System.Type ViewModelType => typeof(DayTradePerformanceViewModel);

	public Control CreateView() => new DayTradePerformanceView();

	/// <summary>
	/// Returns null, so the widget supplies no custom title control.
	/// </summary>
	public Control? CreateTitle() => null;
}
