/*
 * Routes UI events to the view model: a connect click hands it a login-dialog callback owned by
 * the top level, and Enter runs the add-account command.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace CYRINO.App.Widgets.Settings;

public partial class XAccountsSettingView : UserControl
{
  public XAccountsSettingView()
  {
    InitializeComponent();
  }

  XAccountsSettingViewModel? ViewModel => DataContext as XAccountsSettingViewModel;

  async void OnConnectClick(object? sender, RoutedEventArgs e)
  {
    // Does nothing if the DataContext is another type or there is no attached top level.
    if (ViewModel is { } vm && TopLevel.GetTopLevel(this) is { } owner)
      await vm.ConnectWithLoginAsync((logger, ct) => XLogin.XLoginDialog.ShowAsync(owner, logger, ct));
  }

  void OnHandleKeyDown(object? sender, KeyEventArgs e)
  {
    if (e.Key == Key.Enter && ViewModel is { } vm)
    {
      // Enter is consumed even when the command can't run.
      e.Handled = true;
      if (vm.AddAccountCommand.CanExecute(null))
        vm.AddAccountCommand.Execute(null);
    }
  }
}
