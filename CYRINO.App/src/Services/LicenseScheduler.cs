using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Revalidates the licence on the schedule its status asks for, once the gate has started the licence manager.
/// </summary>
public class LicenseScheduler : BackgroundService
{
    private static readonly TimeSpan StartPollInterval = TimeSpan.FromSeconds(5);
    private readonly ILicenseManager _licenseManager;
    private readonly TimeProvider _timeProvider;

    public LicenseScheduler(ILicenseManager licenseManager, TimeProvider timeProvider)
    {
        _licenseManager = licenseManager;
        _timeProvider = timeProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!_licenseManager.IsRequired) return;
        while (!_licenseManager.IsStarted)
            await Task.Delay(StartPollInterval, _timeProvider, stoppingToken);
        while (!stoppingToken.IsCancellationRequested)
        {
            await Task.Delay(LicenseHelpers.GetNextCheckDelay(_licenseManager.Status, _timeProvider.GetUtcNow()), _timeProvider, stoppingToken);
            await _licenseManager.RevalidateAsync(stoppingToken);
        }
    }
}
