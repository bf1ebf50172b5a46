/*
 * Keeps per-hour usage records in the repository while IsActive holds. OnExecutions adds incoming
 * executions to the hours for the current licence key, and TickAsync prunes the hours and reports
 * each due one in turn. Both load the full list, change it and save it under one gate, so neither
 * save overwrites the other's changes.
 */
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Counts the positions traded per hour under a beta licence key and reports each finished hour
/// to the accounts site.
/// </summary>
public class BetaUsageManager(
    IBetaUsageRepository repository,
    ILicenseManager licenseManager,
    IAppAccountManager appAccountManager,
    TimeProvider timeProvider,
    ILogger<BetaUsageManager> logger) : IBetaUsageManager
{
    /// <summary>
    /// Held around each load-change-save cycle; OnExecutions waits on it synchronously and
    /// TickAsync asynchronously.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Earliest time TickAsync may work again after a report asked to retry later; it starts at the
    /// default value, so the first tick is not held back.
    /// </summary>
    private DateTimeOffset _retryAt;

    public bool IsActive => BetaUsageHelpers.IsActive(licenseManager.Status, licenseManager.IsStarted);

    public void OnExecutions(IReadOnlyList<ExecutionDto> executions)
    {
        if (!IsActive)
            return;
        var keyId = licenseManager.Status.LicenseKeyId!;
        _gate.Wait();
        try
        {
            var hours = repository.Get();
            bool marked = BetaUsageHelpers.MarkRunning(hours, keyId, timeProvider.GetUtcNow());
            // Saves when either helper reports a change; MarkRunning already ran above, so its
            // change is saved even when no execution was added.
            if (BetaUsageHelpers.AddExecutions(hours, keyId, executions) | marked)
                repository.Save(hours);
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task TickAsync(CancellationToken cancellationToken = default)
    {
        var now = timeProvider.GetUtcNow();
        // Example: a report answered with a RetryAfter of 5 minutes at 12:00 makes every tick
        // before 12:05 return here without touching the repository.
        if (!IsActive || now < _retryAt)
            return;
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var hours = repository.Get();
            BetaUsageHelpers.MarkRunning(hours, licenseManager.Status.LicenseKeyId!, now);
            BetaUsageHelpers.Prune(hours, now);
            // Hours go out in GetDue order; an hour that is stored or rejected records its sent
            // counts, and the loop moves on to the next.
            foreach (BetaUsageHourEntity hour in BetaUsageHelpers.GetDue(hours, now))
            {
                var report = BetaUsageHelpers.ToReport(hour);
                var result = await appAccountManager.ReportBetaUsageAsync(report, cancellationToken);
                if (result.IsStored || result.IsRejected)
                {
                    if (result.IsRejected)
                        logger.LogWarning("Beta usage for {PeriodStart} refused: {Error}", hour.PeriodStart, result.Error);
                    hour.SentPositions = report.Positions;
                    hour.SentFuturesOrOptionsPositions = report.FuturesOrOptionsPositions;
                    continue;
                }
                // Any other answer stops the loop, so later hours wait for a later tick; a
                // RetryAfter also pushes _retryAt forward.
                if (result.RetryAfter is { } wait)
                    _retryAt = now + wait;
                logger.LogInformation("Beta usage report not sent: {Error}", result.Error);
                break;
            }
            // Also reached after a break, keeping the MarkRunning and Prune changes and the sent
            // counts of hours already reported; an exception from the report call skips this save.
            repository.Save(hours);
        }
        finally
        {
            _gate.Release();
        }
    }
}
