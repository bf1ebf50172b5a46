using System.Threading.Channels;

namespace IBKR.Net.Client;

/// <summary>Writes every decoded value to <see cref="Reader"/> until an error or the close ends it.</summary>
public sealed class StreamHandler<T>(Func<string[], IEnumerable<T>?> decode) : IRequestHandler
{
    private readonly Channel<T> _channel = Channel.CreateUnbounded<T>(new() { SingleWriter = true });

    public ChannelReader<T> Reader => _channel.Reader;

    public void OnMessage(string[] fields)
    {
        foreach (var value in decode(fields) ?? [])
        {
            _channel.Writer.TryWrite(value);
        }
    }

    public void OnError(Exception error) => _channel.Writer.TryComplete(error);

    public void OnClosed(Exception error) => _channel.Writer.TryComplete(error);
}
