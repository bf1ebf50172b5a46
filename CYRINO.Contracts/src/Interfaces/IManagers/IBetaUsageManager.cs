using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Buffers per (cBot name, placing app) order counts between usage self-reports.
/// </summary>
public interface IBetaUsageManager
{
    /// <summary>True when usage is counted and reported - otherwise no count is ever buffered nor reported.</summary>
    bool IsActive { get; }

    /// <summary>
    /// Counts the executions attributed to a cBot under the placing app. Already-counted positions are skipped.
    /// </summary>
    void OnExecutions(IReadOnlyList<ExecutionDto> executions);

    /// <summary>
    /// Flushes buffered counts when due; failed reports are re-buffered.
    /// </summary>
    Task TickAsync(CancellationToken cancellationToken = default);
}
