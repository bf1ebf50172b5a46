using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Records the day's executions into the trade journal, and writes the journal out on stop.
/// </summary>
public class TradeJournalRecorder : BackgroundService
{
    private readonly ITradeJournalManager _tradeJournalManager;
    private readonly IConnectionManager _connectionManager;

    public TradeJournalRecorder(ITradeJournalManager tradeJournalManager, IConnectionManager connectionManager)
    {
        _tradeJournalManager = tradeJournalManager;
        _connectionManager = connectionManager;
    }

    /// <summary>
    /// One recording per connected session: RecordAsync reads the broker's accounts and capabilities once, so it
    /// starts when the connection is up and is stopped when the session ends.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            var connected = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            using var session = CancellationTokenSource.CreateLinkedTokenSource(stoppingToken);
            void OnStatusChanged(ConnectionStatusDto status)
            {
                if (status.State == ConnectionState.Connected)
                    connected.TrySetResult();
                else if (connected.Task.IsCompleted)
                    session.Cancel();
            }

            _connectionManager.StatusChanged += OnStatusChanged;
            try
            {
                // A Connected state reached before subscribing raises no event, so the current one is applied once.
                OnStatusChanged(_connectionManager.Status);
                await connected.Task.WaitAsync(stoppingToken);
                await _tradeJournalManager.RecordAsync(session.Token);
            }
            finally
            {
                _connectionManager.StatusChanged -= OnStatusChanged;
            }
        }
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await base.StopAsync(cancellationToken);
        _tradeJournalManager.Flush();
    }
}
