/*
 * Shares one position subscription among all position listeners. Each caller registers its handler
 * under _positionsLock and sends the position request. The cancel message goes out only when the
 * last listener leaves on a live connection. Incoming position messages and a closed connection
 * are delivered to a snapshot of the current listeners.
 */
using IBKR.Net.Client;
using IBKR.Net.Protocol;

namespace IBKR.Net;

public sealed partial class IbkrClient
{
    // Positions belong to the session, not to a request: all listeners share one
    // subscription, cancelled when the last one leaves.
    private Task RequestPositionsAsync(CancellationToken cancellationToken) =>
        _connection.SendAsync(
            new RequestBuilder("61").Add(1).Build(),
            cancellationToken);

    private void AddPositionListener(IRequestHandler handler)
    {
        lock (_positionsLock)
        {
            _positionListeners.Add(handler);
        }
    }

    private async Task RemovePositionListenerAsync(IRequestHandler handler)
    {
        bool last;
        lock (_positionsLock)
        {
            _positionListeners.Remove(handler);
            // Removal and the count are checked in the same lock, so of two listeners leaving at
            // once only the one that empties the list sends the cancel.
            last = _positionListeners.Count == 0;
        }
        if (last && IsConnected)
        {
            await SendQuietlyAsync(new RequestBuilder("64").Add(1))
                .ConfigureAwait(false);
        }
    }

    private void OnPositionMessage(string[] fields)
    {
        IRequestHandler[] listeners;
        lock (_positionsLock)
        {
            // The list is copied under the lock and called outside it, so a listener may add or
            // remove listeners while it handles a message.
            listeners = _positionListeners.ToArray();
        }
        foreach (var listener in listeners)
        {
            listener.OnMessage(fields);
        }
    }

    private void OnPositionsClosed(Exception error)
    {
        IRequestHandler[] listeners;
        lock (_positionsLock)
        {
            listeners = _positionListeners.ToArray();
        }
        foreach (var listener in listeners)
        {
            listener.OnClosed(error);
        }
    }
}
