/*
 * Loads the controls defined in markup, then binds them to a new OrdersViewModel of their own.
 */
using Avalonia.Controls;
using CYRINO.App.Widgets.Orders;

namespace CYRINO.App.Widgets.Orders;

public partial class OrdersView : UserControl
{
    public OrdersView()
    {
        InitializeComponent();
        DataContext = new OrdersViewModel();
    }
}
