/*
 * Background service that first calls the updater's CleanUp. For non-dev versions, it then waits
 * the startup delay and checks for updates once per UpdateCheckInterval. The CheckForUpdates
 * setting is read each cycle, so turning it on or off takes effect at the next interval.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Services;

public class UpdateScheduler : BackgroundService
{
    private readonly IUpdateManager _updateManager;
    private readonly ISettingsManager _settingsManager;
    private readonly IAppUpdater _appUpdater;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<UpdateScheduler> _logger;

    public UpdateScheduler(IUpdateManager updateManager, ISettingsManager settingsManager,
        IAppUpdater appUpdater, TimeProvider timeProvider, ILogger<UpdateScheduler> logger)
    {
        _updateManager = updateManager;
        _settingsManager = settingsManager;
        _appUpdater = appUpdater;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _appUpdater.CleanUp();

        // Dev versions stop here, after CleanUp, so they never check for updates.
        if (UpdateHelpers.IsDevVersion(_appUpdater.CurrentVersion)) return;

        try
        {
            // The delays use the injected TimeProvider, so tests can advance time instead of
            // waiting.
            await Task.Delay(AppConstants.UpdateStartupDelay, _timeProvider, stoppingToken);

            while (!stoppingToken.IsCancellationRequested)
            {
                if (_settingsManager.GetAppSettings().CheckForUpdates)
                {
                    await _updateManager.CheckAsync(stoppingToken);
                }

                await Task.Delay(AppConstants.UpdateCheckInterval, _timeProvider, stoppingToken);
            }
        }
        catch (OperationCanceledException ex) when (stoppingToken.IsCancellationRequested)
        {
            // Only cancellation during shutdown is caught; any other exception from CheckAsync
            // ends ExecuteAsync and with it the loop.
            _logger.LogCancelled(ex);
        }
    }
}
