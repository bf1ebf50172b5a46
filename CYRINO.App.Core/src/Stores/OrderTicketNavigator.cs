using CYRINO.Contracts.Dtos.Orders;

namespace CYRINO.App.Stores;

/// <summary>
/// Opens the order ticket on demand, with a pre-filled <see cref="OrderDraftDto"/> — the channel an
/// out-of-ticket origin (chart click, ladder row, …) uses to put a proposed order in front of the
/// trader. Decoupled-event pattern: listeners stage the draft and reveal the trade dock.
/// </summary>
public class OrderTicketNavigator
{
    /// <summary>Raised when <see cref="Open"/> is invoked with a draft to stage.</summary>
    public event Action<OrderDraftDto>? OpenRequested;

    /// <summary>Raised when <see cref="Modify"/> is invoked with a working order to edit.</summary>
    public event Action<OpenOrderDto>? ModifyRequested;

    /// <summary>Stages <paramref name="draft"/> on the ticket and reveals the trade dock.</summary>
    public void Open(OrderDraftDto draft) => OpenRequested?.Invoke(draft);

    /// <summary>
    /// Loads a working order's terms onto the ticket for modification and reveals the trade dock.
    /// </summary>
    public void Modify(OpenOrderDto order) => ModifyRequested?.Invoke(order);
}
