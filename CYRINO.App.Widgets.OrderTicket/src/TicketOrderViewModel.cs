/*
 * Holds the displayed state of one submitted order. It starts as "Sent" and Working. Apply then
 * copies each broker status update in, or Fail marks the order rejected locally with an error
 * message.
 */
using CommunityToolkit.Mvvm.ComponentModel;

using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.OrderTicket;

public partial class TicketOrderViewModel : ViewModelBase
{
    public TicketOrderViewModel(long orderId, string description)
    {
        OrderId = orderId;
        Description = $"#{orderId} {description}";
        Status = "Sent";
        Kind = OrderStatusKind.Working;
    }

    public long OrderId { get; }
    public string Description { get; }
    [ObservableProperty] private string status;
    [ObservableProperty] private string? fillText;
    /// <summary>
    /// Changing IsDone also raises change notification for IsWorking, so bindings to it update.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsWorking))] private bool isDone;
    /// <summary>
    /// Changing Kind also raises change notification for IsFilled and IsFailed, which are computed
    /// from it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsFilled), nameof(IsFailed))] private OrderStatusKind kind;
    public bool IsFilled => Kind == OrderStatusKind.Filled;
    /// <summary>
    /// Cancelled orders count as failed as well as Rejected ones.
    /// </summary>
    public bool IsFailed => Kind is OrderStatusKind.Rejected or OrderStatusKind.Cancelled;
    /// <summary>
    /// Depends only on IsDone, not on Kind, so a Filled order is still working until the update
    /// sets IsDone.
    /// </summary>
    public bool IsWorking => !IsDone;

    [ObservableProperty] private string? error;

    public void Apply(Contracts.Dtos.Orders.OrderStatusDto status)
    {
        Status = status.Status;
        Kind = status.Kind;
        IsDone = status.IsDone;
        // Fill text appears only once some quantity has filled, for example 100 filled yields
        // "<quantity> filled @ <average price>"; otherwise it is cleared to null.
        FillText = status.Filled > 0 ? $"{FormatHelpers.Quantity(status.Filled)} filled @ {FormatHelpers.Price(status.AverageFillPrice)}" : null;
    }

    public void Fail(string error)
    {
        // Error is set only here; Apply never clears it.
        Status = "Rejected";
        Kind = OrderStatusKind.Rejected;
        IsDone = true;
        Error = error;
    }
}
