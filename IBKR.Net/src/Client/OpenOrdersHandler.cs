using IBKR.Net.Protocol;

namespace IBKR.Net.Client;

/// <summary>
/// Collects open orders ("5"), takes filled and remaining quantities from their statuses ("3"),
/// and completes at the end message ("53").
/// </summary>
public sealed class OpenOrdersHandler
{
    private readonly Dictionary<int, OpenOrder> _orders = [];
    private readonly Dictionary<int, OrderStatus> _statuses = [];
    private readonly TaskCompletionSource<IReadOnlyList<OpenOrder>> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<IReadOnlyList<OpenOrder>> Result => _result.Task;

    public void OnMessage(string[] fields)
    {
        switch (fields[0])
        {
            case "5":
                var order = Decoders.OpenOrder(fields);
                _orders[order.OrderId] = _statuses.TryGetValue(order.OrderId, out var known) ? Merge(order, known) : order;
                break;
            case "3":
                var status = Decoders.OrderStatus(fields);
                _statuses[status.OrderId] = status;
                if (_orders.TryGetValue(status.OrderId, out var open))
                {
                    _orders[status.OrderId] = Merge(open, status);
                }
                break;
            case "53":
                _result.TrySetResult(_orders.Values.ToArray());
                break;
        }
    }

    public void OnClosed(Exception error) => _result.TrySetException(error);

    private static OpenOrder Merge(OpenOrder order, OrderStatus status) =>
        order with { Filled = status.Filled, Remaining = status.Remaining };
}
