using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using CYRINO.App.Controls;
using CYRINO.App.ViewModels;
using CYRINO.App.Widgets.OrderTicket;
using CYRINO.Contracts.Dtos.Orders;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.OrderTicket;

/// <summary>
/// Dialog host for the order ticket. The VM carries its own connection wiring, so this
/// holds no broker subscriptions of its own.
/// </summary>
public partial class OrderTicketWindow : AppWindow
{
  public OrderTicketWindow() => InitializeComponent();

  /// <summary>The ticket for a fresh order, prefilled from a chart/DOM draft.</summary>
  public static Task ShowAsync(Window? owner, OrderDraftDto draft)
  {
    OrderTicketViewModel viewModel = Program.Services.GetRequiredService<OrderTicketViewModel>();
    viewModel.Prefill(draft);
    // A fresh view model is resolved per window, and the window disposes it on close, so it must
    // not be shared with another ticket.
    return Show(owner, viewModel);
  }

  /// <summary>The ticket in modify mode, prefilled from a working order.</summary>
  public static Task ShowModifyAsync(Window? owner, OpenOrderDto order)
  {
    OrderTicketViewModel viewModel = Program.Services.GetRequiredService<OrderTicketViewModel>();
    viewModel.BeginModify(order);
    return Show(owner, viewModel);
  }

  private static Task Show(Window? owner, OrderTicketViewModel viewModel)
  {
    OrderTicketWindow window = new() { DataContext = viewModel };
    // Closes the dialog as soon as a modify is sent; a fresh order leaves the window open.
    viewModel.ModifySent += window.Close;
    window.Closed += (_, _) =>
    {
      // Unhooks before disposing so the view model holds no reference to a closed window.
      viewModel.ModifySent -= window.Close;
      viewModel.Dispose();
    };
    // The returned task completes only when the dialog closes, after the view model is disposed.
    return window.ShowDialog(owner);
  }
}
