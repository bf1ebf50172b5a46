using System.Threading.Channels;
using IBKR.Net.Protocol;

namespace IBKR.Net.Client;

/// <summary>
/// The status stream of one placed order; ends, and calls onDone, at its first final status.
/// </summary>
public sealed class OrderHandler(Action onDone) : IRequestHandler
{
    private readonly Channel<OrderStatus> _channel = Channel.CreateUnbounded<OrderStatus>(new() { SingleWriter = true });

    public ChannelReader<OrderStatus> Reader => _channel.Reader;

    public void OnMessage(string[] fields)
    {
        if (fields[0] != "3")
        {
            return;
        }
        var status = Decoders.OrderStatus(fields);
        _channel.Writer.TryWrite(status);
        if (status.IsDone && _channel.Writer.TryComplete())
        {
            onDone();
        }
    }

    public void OnError(Exception error) => _channel.Writer.TryComplete(error);

    public void OnClosed(Exception error) => _channel.Writer.TryComplete(error);
}
