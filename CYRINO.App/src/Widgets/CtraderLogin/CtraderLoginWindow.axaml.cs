using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CYRINO.App.Controls;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.App.Widgets.CtraderLogin;

public partial class CtraderLoginWindow : AppWindow
{
  public CtraderLoginWindow() => InitializeComponent();


  /// <summary>
  /// Opens the login window as a dialog over the owner. Signing in opens the system browser
  /// (or shows the address when it cannot be launched), and the window closes when the view
  /// model reports that it is done.
  /// </summary>
  public static async Task ShowAsync( Window owner )
  {
    var viewModel = Program.Services.GetRequiredService<CtraderLoginViewModel>();

    var window = new CtraderLoginWindow { DataContext = viewModel };

    // The view model only asks for the address to be opened; when the launcher reports failure the
    // address is shown in Message instead, so signing in still works without a browser.
    viewModel.OpenBrowser = async uri =>
    {
      if ( !await window.Launcher.LaunchUriAsync( uri ) )
      {
        viewModel.Message = $"Open this address in your browser: {uri}";
      }
    };

    // Done closes the window, which ends ShowDialog and lets ShowAsync return.
    viewModel.Done += () => window.Close();

    // Loading starts once the window is open, so any message or account list it sets lands in a
    // visible dialog.
    window.Opened += ( _, _ ) => viewModel.LoadAsync();

    await window.ShowDialog( owner );
  }


  void OnCloseClick( object? sender, RoutedEventArgs e ) => Close();
}
