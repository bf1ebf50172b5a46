using IBKR.Net.Protocol;

namespace IBKR.Net.Client;

/// <summary>
/// Collects executions ("11"), attaches the commission reports ("59") by execution id, and
/// completes at the end message ("55").
/// </summary>
public sealed class ExecutionsHandler : IRequestHandler
{
    private readonly List<Execution> _executions = [];
    private readonly TaskCompletionSource<IReadOnlyList<Execution>> _result = new(TaskCreationOptions.RunContinuationsAsynchronously);

    public Task<IReadOnlyList<Execution>> Result => _result.Task;

    public void OnMessage(string[] fields)
    {
        switch (fields[0])
        {
            case "11":
                _executions.Add(Decoders.ExecutionDetails(fields));
                break;
            case "59":
                var report = Decoders.CommissionReport(fields);
                var index = _executions.FindIndex(e => e.ExecId == report.ExecId);
                if (index >= 0)
                {
                    _executions[index] = _executions[index] with { Commission = report };
                }
                break;
            case "55":
                _result.TrySetResult(_executions.ToArray());
                break;
        }
    }

    public void OnError(Exception error) => _result.TrySetException(error);

    public void OnClosed(Exception error) => _result.TrySetException(error);
}
