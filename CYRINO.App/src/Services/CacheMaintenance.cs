using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Keeps the caches and the news archive within their limits, and writes the snapshots out on stop.
/// </summary>
public class CacheMaintenance : BackgroundService
{
    private static readonly TimeSpan Interval = TimeSpan.FromHours(1);
    private readonly ICacheManager _cacheManager;
    private readonly INewsArchiveManager _newsArchiveManager;
    private readonly ISnapshotCacheManager _snapshotCacheManager;
    private readonly TimeProvider _timeProvider;

    public CacheMaintenance(ICacheManager cacheManager, INewsArchiveManager newsArchiveManager, ISnapshotCacheManager snapshotCacheManager, TimeProvider timeProvider)
    {
        _cacheManager = cacheManager;
        _newsArchiveManager = newsArchiveManager;
        _snapshotCacheManager = snapshotCacheManager;
        _timeProvider = timeProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        await Task.Yield();
        _cacheManager.RunStartupMaintenance();
        while (!stoppingToken.IsCancellationRequested)
        {
            _newsArchiveManager.ApplyRetention();
            await Task.Delay(Interval, _timeProvider, stoppingToken);
            _cacheManager.EnforceSizeLimit();
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken);
        _snapshotCacheManager.FlushAll();
    }
}
