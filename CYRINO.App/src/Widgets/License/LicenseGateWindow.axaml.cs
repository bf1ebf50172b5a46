/*
 * Starts the view model's Start on window opening; the quit handler simply closes the window.
 */
using Avalonia.Interactivity;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.License;

public partial class LicenseGateWindow : AppWindow
{
  public LicenseGateWindow()
  {
    InitializeComponent();
    // Nothing runs if DataContext is null or another type.
    Opened += (_, _) => (DataContext as LicenseGateViewModel)?.Start();
  }

  private void OnQuitClick(object sender, RoutedEventArgs e) => Close();
}
