using CYRINO.Contracts.Dtos.Executions;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Fill alerts are deduplicated per session. Call BeginSession before the first OnExecutions of a
/// login.
/// </summary>
public interface IFillAlertManager
{
    /// <summary>
    /// Starts a fresh session: fills are counted only from the next first report of an
    /// execution id, so restarting gateway logins don't re-alert on the same day's fills.
    /// </summary>
    void BeginSession();

    /// <summary>New fills alerted — part fills, frequent traders' burst fills, and OA fills alike.</summary>
    int OnExecutions(IReadOnlyList<ExecutionDto> executions);
}
