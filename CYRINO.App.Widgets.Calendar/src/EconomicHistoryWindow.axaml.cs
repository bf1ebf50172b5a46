/*
 * Forwards the row list's container events to the view model, calling ShowRow when a container is
 * prepared for a row and HideRow when it is cleared. Open attaches the view model, disposes it
 * when the window closes, and calls Start only after the window is shown.
 */
using Avalonia.Controls;
using CYRINO.App.Controls;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// View-only window; tells <see cref="EconomicHistoryViewModel"/> which rows
/// come into and leave view.
/// </summary>
public partial class EconomicHistoryWindow : AppWindow
{
  public EconomicHistoryWindow()
  {
    InitializeComponent();
    RowList.ContainerPrepared += OnContainerPrepared;
    RowList.ContainerClearing += OnContainerClearing;
  }

  private void OnContainerPrepared(object? sender, ContainerPreparedEventArgs e)
  {
    // The row comes from ItemFromContainer, or from the container's DataContext if that is null;
    // without a matching view model or row nothing happens.
    if (DataContext is EconomicHistoryViewModel viewModel &&
        (RowList.ItemFromContainer(e.Container) ?? e.Container.DataContext) is EconomicHistoryRowViewModel row)
    {
      viewModel.ShowRow(row);
    }
  }

  private void OnContainerClearing(object? sender, ContainerClearingEventArgs e)
  {
    if (DataContext is EconomicHistoryViewModel viewModel &&
        (RowList.ItemFromContainer(e.Container) ?? e.Container.DataContext) is EconomicHistoryRowViewModel row)
    {
      viewModel.HideRow(row);
    }
  }

  /// <summary>Show the window and start the view model.</summary>
  public static EconomicHistoryWindow Open(EconomicHistoryViewModel viewModel, Window? owner)
  {
    var window = new EconomicHistoryWindow { DataContext = viewModel };
    window.Closed += (_, _) => viewModel.Dispose();
    if (owner is not null)
      window.Show(owner);
    else
      window.Show();
    viewModel.Start();
    return window;
  }
}
