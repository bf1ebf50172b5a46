using Avalonia.Controls;
using Avalonia.Interactivity;

namespace CYRINO.App.Widgets.ConnectionBar;

/// <summary>The bar control: a status dot plus the broker-gateway state. Clicking it opens the owning window's
/// gateway dialog (IB Gateway or CTrader, whichever the active broker is).</summary>
public partial class ConnectionBarView : UserControl
{
    /// <summary>
    /// Nothing here subscribes to the view model, so the control needs no teardown.
    /// </summary>
    public ConnectionBarView() => InitializeComponent();

    private void OnClick(object? sender, RoutedEventArgs e)
    {
        // Both dialogs need an owning window; without one the click does nothing.
        if (TopLevel.GetTopLevel(this) is not Window owner) return;
        // A missing or foreign data context falls back to the IB Gateway dialog.
        if (DataContext is ConnectionBarViewModel vm && vm.IsCtrader)
            CtraderLogin.CtraderLoginWindow.ShowAsync(owner);
        else
            Gateway.GatewayWindow.ShowAsync(owner);
    }
}
