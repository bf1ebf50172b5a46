using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Records the day's executions into the trade journal, and writes the journal out on stop.
/// </summary>
public class TradeJournalRecorder : BackgroundService
{
    private readonly ITradeJournalManager _tradeJournalManager;

    public TradeJournalRecorder(ITradeJournalManager tradeJournalManager)
    {
        _tradeJournalManager = tradeJournalManager;
    }

    protected override Task ExecuteAsync(CancellationToken stoppingToken) => _tradeJournalManager.RecordAsync(stoppingToken);

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken);
        _tradeJournalManager.Flush();
    }
}
