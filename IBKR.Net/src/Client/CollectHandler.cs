namespace IBKR.Net.Client;

/// <summary>
/// Collects every decoded value, and completes once the message with id endMessageId has been
/// decoded too.
/// </summary>
public sealed class CollectHandler<T>(Func<string[], IEnumerable<T>?> decode, string endMessageId) : IRequestHandler
{
    private readonly List<T> _values = [];
    private readonly TaskCompletionSource<IReadOnlyList<T>> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<IReadOnlyList<T>> Result => _result.Task;

    public void OnMessage(string[] fields)
    {
        if (decode(fields) is { } values)
        {
            _values.AddRange(values);
        }
        if (fields[0] == endMessageId)
        {
            _result.TrySetResult(_values.ToArray());
        }
    }

    public void OnError(Exception error) => _result.TrySetException(error);

    public void OnClosed(Exception error) => _result.TrySetException(error);
}
