using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// While the beta usage report is active: hands executions to it and lets it report on its own schedule.
/// </summary>
public class BetaUsageReporter : BackgroundService
{
    private static readonly TimeSpan TickInterval = TimeSpan.FromMinutes(1);
    private readonly IBetaUsageManager _betaUsageManager;
    private readonly ITradeJournalManager _tradeJournalManager;
    private readonly TimeProvider _timeProvider;

    public BetaUsageReporter(IBetaUsageManager betaUsageManager, ITradeJournalManager tradeJournalManager, TimeProvider timeProvider)
    {
        _betaUsageManager = betaUsageManager;
        _tradeJournalManager = tradeJournalManager;
        _timeProvider = timeProvider;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        if (!_betaUsageManager.IsActive) return;
        _tradeJournalManager.ExecutionsReceived += _betaUsageManager.OnExecutions;
        try
        {
            while (!stoppingToken.IsCancellationRequested)
            {
                await _betaUsageManager.TickAsync(stoppingToken);
                await Task.Delay(TickInterval, _timeProvider, stoppingToken);
            }
        }
        finally
        {
            _tradeJournalManager.ExecutionsReceived -= _betaUsageManager.OnExecutions;
        }
    }
}
