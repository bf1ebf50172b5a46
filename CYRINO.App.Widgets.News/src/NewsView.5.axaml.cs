using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Presenters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.Contracts;
using CYRINO.Contracts.Messages;
using CYRINO.App.Services;
using CYRINO.App.Widgets.Core;
using CYRINO.Contracts.Windows;

namespace CYRINO.App.Widgets.News;

public partial class NewsView : UserControl
{
  // Widget-host hooks.
  public event Action<string>? WindowTitleChanged;
  public event Func<Task>? UserInteractionRequested;

  /// <summary>
  /// Two-way, so the host and the view can both switch edit mode; true hides the whole view-mode
  /// panel.
  /// </summary>
  [GenerateDependencyProperty(Attributes = BindingMode.TwoWay)]
  public partial bool IsEditMode { get; set; }

  // The item the user last interacted with. Empty until the first interaction.
  [GenerateDependencyProperty(Attributes = BindingMode.TwoWay)]
  public partial string? SelectedItemId { get; set; }

  // In-session only — reset to false each launch, never persisted.
  [GenerateDependencyProperty]
  public partial bool ShowOlder { get; set; }

  /// <summary>
  /// The item templates bind to the view model, so nothing in the constructor reads DataContext;
  /// the host assigns it afterwards.
  /// </summary>
  public NewsView()
  {
    InitializeComponent();
  }

  // Credential expiry: pause the periodic refresh.
  public void OnCredentialsLost()
  {
    // Does nothing when DataContext is not a NewsViewModel, so a call made before the host assigns
    // one is dropped.
    if(this.DataContext is NewsViewModel vm)
      vm.PauseRefresh();
  }

  private event Action<CYRINO.Contracts.Messages.EnvironmentStateMessage>? ViewEnvironmentStateHandler;
  /// <summary>
  /// Does nothing while no handler is attached to ViewEnvironmentStateHandler.
  /// </summary>
  public void OnEnvironmentStateChanged(CYRINO.Contracts.Messages.EnvironmentStateMessage msg) => ViewEnvironmentStateHandler?.Invoke(msg);

  // Called after the widget has been wired to its window.
  public void OnWidgetLoaded()
  {
    if(this.DataContext is NewsViewModel newsVM)
      newsVM.OnViewLoaded();
  }
}
