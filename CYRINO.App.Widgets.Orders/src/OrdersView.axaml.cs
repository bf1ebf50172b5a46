/*
 * Sets up an orders DataGrid: SupportsProtection and the Stop-loss and Take-profit column headers
 * go to DataGridColumnVisibility.Follow, and per-row clicks run the view model's cancel or edit
 * command with that row's order.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

using CYRINO.App.Helpers;
using CYRINO.Contracts.Dtos.Orders;

namespace CYRINO.App.Widgets.Orders;

public partial class OrdersView : UserControl
{
	public OrdersView()
	{
		InitializeComponent();

		DataGridColumnVisibility.Follow<OrdersViewModel>(
			OrdersGrid,
			nameof(OrdersViewModel.SupportsProtection),
			o => o.SupportsProtection,
			["Stop-loss", "Take-profit"]);
	}

	private void OnCancelClick(
		object?         sender,
		RoutedEventArgs e)
	{
		// A click counts only if its sender's DataContext is an OpenOrderDto row; any other sender
		// is ignored.
		if (sender is not Control { DataContext: OpenOrderDto dto })
		{
			return;
		}

		// If the view's DataContext is not an OrdersViewModel, no command runs.
		if (DataContext is not OrdersViewModel viewModel)
		{
			return;
		}

		viewModel.CancelOrderCommand.Execute(dto);
	}

	private void OnEditClick(
		object?         sender,
		RoutedEventArgs e)
	{
		if (sender is not Control { DataContext: OpenOrderDto dto })
		{
			return;
		}

		if (DataContext is not OrdersViewModel viewModel)
		{
			return;
		}

		viewModel.EditOrderCommand.Execute(dto);
	}
}
