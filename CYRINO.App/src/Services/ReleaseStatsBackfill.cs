using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Fills the release statistics of the economic events in view, through the backfill manager.
/// </summary>
public class ReleaseStatsBackfill : BackgroundService
{
    private readonly IReleaseStatsBackfillManager _releaseStatsBackfillManager;

    public ReleaseStatsBackfill(IReleaseStatsBackfillManager releaseStatsBackfillManager)
    {
        _releaseStatsBackfillManager = releaseStatsBackfillManager;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => _releaseStatsBackfillManager.RunAsync(stoppingToken);
}
