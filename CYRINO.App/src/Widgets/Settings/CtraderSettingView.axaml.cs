using Avalonia.Controls;
using Avalonia.Interactivity;
using CYRINO.App.Widgets.CtraderLogin;

namespace CYRINO.App.Widgets.Settings;

/// <summary>
/// Settings panel body for the cTrader connection: sign-in state, the log-in and sign-out actions,
/// and the optional bring-your-own Open API app.
/// </summary>
public partial class CtraderSettingView : UserControl
{
	/// <summary>
	/// Instantiates the panel from CtraderSettingView.axaml: a single StackPanel holding the title,
	/// status text, sign-in row, error text and the bring-your-own-app expander.
	/// </summary>
	public CtraderSettingView()
	{
		InitializeComponent();
	}

	/// <summary>
	/// Starts the browser log-in through the view model, showing the log-in window over this
	/// panel's own window; a no-op when there is no view model or no owning window.
	/// </summary>
	/// <param name="sender">The log-in button, surfaced by Avalonia (ignored).</param>
	/// <param name="e">The click event, surfaced by Avalonia (ignored).</param>
	private async void OnSignInClick(object? sender, RoutedEventArgs e)
	{
		// Both guards are needed: the log-in window is shown over an owner Window, so a panel
		// hosted outside a Window, or one with no view model yet bound, returns without starting
		// sign-in.
		if (DataContext is not CtraderSettingViewModel viewModel
			|| TopLevel.GetTopLevel(this) is not Window owner)
		{ return; }
		// Showing the window is passed as a callback, so the view model decides when to open it
		// and needs no reference to Avalonia windows.
		await viewModel.SignInAsync(() => CtraderLoginWindow.ShowAsync(owner));
	}
}
