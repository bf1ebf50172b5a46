/*
 * Registers the Orders tool with the workspace: it supplies display metadata, pulls data from the
 * default broker, and pairs the OrdersViewModel type with an OrdersView built on request.
 */
using Avalonia.Controls;
using Avalonia.Input;

using CYRINO.App.Workspace;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Orders;

/// <summary>
/// Orders widget definition and factory.
/// </summary>
public class OrdersWidget : IWidgetDefinition
{
	/// <inheritdoc />
	public WorkspaceTool Tool => WorkspaceTool.Orders;

	/// <inheritdoc />
	public WidgetCategory Category => WidgetCategory.Ibkr;

	/// <inheritdoc />
	public WidgetSourceMode SourceMode => WidgetSourceMode.DefaultBroker;

	/// <inheritdoc />
	public string Title => "Orders";

	/// <inheritdoc />
	public string Icon => "M5,2H15L20,7V22H5Z M8,10V12H17V10Z M8,14V16H17V14Z M8,18V20H14V18Z";

	/// <inheritdoc />
	public Key? FocusKey => Key.O;

	/// <inheritdoc />
	public Type ViewModelType => typeof(OrdersViewModel);

	/// <inheritdoc />
	public Control CreateView()
	{
		// Each call builds a new control, so no view instance is shared between widgets.
		return new OrdersView();
	}

	/// <inheritdoc />
	public Control? CreateTitle()
	{
		// This widget supplies no title control.
		return null;
	}
}
