using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Imports the IBKR Flex statements on the flex import manager's schedule.
/// </summary>
public class FlexImportScheduler : BackgroundService
{
    private readonly IFlexImportManager _flexImportManager;

    public FlexImportScheduler(IFlexImportManager flexImportManager)
    {
        _flexImportManager = flexImportManager;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => _flexImportManager.RunAsync(stoppingToken);
}
