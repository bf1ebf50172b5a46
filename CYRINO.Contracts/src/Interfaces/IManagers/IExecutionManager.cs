using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Executions come wrapped in CachedDto, so a caller can tell whether it got cached or fresh data.
/// </summary>
public interface IExecutionManager
{
    /// <summary>
    /// The account's executions over its active-orders cache window — the same number of
    /// rolling days the cached positions carry activity for, so the two lists agree about
    /// what "recent" means, which of IB's window they use. Replay returns every fill
    /// in the recording and fresh data: the recording was captured in full.
    /// </summary>
    Task<CachedDto<IReadOnlyList<ExecutionDto>>> GetExecutionsAsync(string account, CancellationToken cancellationToken = default);
}
