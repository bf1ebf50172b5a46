using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Watches the price alerts and rings each one that triggers.
/// </summary>
public class PriceAlertService : BackgroundService
{
    private readonly IPriceAlertManager _priceAlertManager;
    private readonly IPriceAlertAlarmManager _priceAlertAlarmManager;

    public PriceAlertService(IPriceAlertManager priceAlertManager, IPriceAlertAlarmManager priceAlertAlarmManager)
    {
        _priceAlertManager = priceAlertManager;
        _priceAlertAlarmManager = priceAlertAlarmManager;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _priceAlertManager.AlertTriggered += _priceAlertAlarmManager.OnTriggered;
        try
        {
            await _priceAlertManager.WatchAsync(stoppingToken);
        }
        finally
        {
            _priceAlertManager.AlertTriggered -= _priceAlertAlarmManager.OnTriggered;
        }
    }
}
