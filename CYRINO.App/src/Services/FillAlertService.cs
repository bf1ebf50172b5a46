using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// Sounds fill alerts: a session begins on each connect, and new executions go to the fill alert manager.
/// </summary>
public class FillAlertService : IHostedService
{
    private readonly IConnectionManager _connectionManager;
    private readonly ITradeJournalManager _tradeJournalManager;
    private readonly IFillAlertManager _fillAlertManager;
    private bool _connected;

    public FillAlertService(IConnectionManager connectionManager, ITradeJournalManager tradeJournalManager, IFillAlertManager fillAlertManager)
    {
        _connectionManager = connectionManager;
        _tradeJournalManager = tradeJournalManager;
        _fillAlertManager = fillAlertManager;
    }

    public Task StartAsync(CancellationToken cancellationToken)
    {
        _connectionManager.StatusChanged += OnStatusChanged;
        _tradeJournalManager.ExecutionsReceived += OnExecutions;
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        _connectionManager.StatusChanged -= OnStatusChanged;
        _tradeJournalManager.ExecutionsReceived -= OnExecutions;
        return Task.CompletedTask;
    }

    private void OnStatusChanged(ConnectionStatusDto status)
    {
        var connected = status.State == ConnectionState.Connected;
        if (connected && !_connected) _fillAlertManager.BeginSession();
        _connected = connected;
    }

    private void OnExecutions(IReadOnlyList<ExecutionDto> executions) => _fillAlertManager.OnExecutions(executions);
}
