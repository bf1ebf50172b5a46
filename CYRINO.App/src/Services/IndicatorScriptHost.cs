using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Compiles the user's indicator scripts and follows their folder, through the indicator manager.
/// </summary>
public class IndicatorScriptHost : BackgroundService
{
    private readonly IIndicatorManager _indicatorManager;

    public IndicatorScriptHost(IIndicatorManager indicatorManager)
    {
        _indicatorManager = indicatorManager;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => _indicatorManager.RunAsync(stoppingToken);
}
