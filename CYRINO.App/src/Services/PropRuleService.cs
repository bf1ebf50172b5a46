using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Watches the prop accounts against their rules, through the prop rule manager.
/// </summary>
public class PropRuleService : BackgroundService
{
    private readonly IPropRuleManager _propRuleManager;

    public PropRuleService(IPropRuleManager propRuleManager)
    {
        _propRuleManager = propRuleManager;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => _propRuleManager.WatchAsync(stoppingToken);
}
