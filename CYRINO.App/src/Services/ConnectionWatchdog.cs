using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Services;

/// <summary>
/// The background job that keeps the broker session up: every few seconds the connection manager checks it and
/// reconnects one that has dropped.
/// </summary>
public class ConnectionWatchdog : BackgroundService
{
    #region Fields

    /// <summary>How often the session is checked; shorter than the first reconnect delay.</summary>
    private static readonly TimeSpan Interval = TimeSpan.FromSeconds(1);

    /// <summary>The connection manager.</summary>
    private readonly IConnectionManager _connectionManager;

    private readonly TimeProvider _timeProvider;
    private readonly ILogger<ConnectionWatchdog> _logger;

    #endregion Fields

    #region Constructor

    /// <summary>Initializes a new instance of the <see cref="ConnectionWatchdog"/> class.</summary>
    public ConnectionWatchdog(IConnectionManager connectionManager, TimeProvider timeProvider, ILogger<ConnectionWatchdog> logger)
    {
        _connectionManager = connectionManager;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    #endregion Constructor

    #region Methods

    #region Overrides

    /// <summary>
    /// Runs until the host stops. A failed check is logged and the next one runs on time.
    /// </summary>
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await _connectionManager.CheckHealthAsync(stoppingToken);
            }
            catch (Exception ex) when (!stoppingToken.IsCancellationRequested)
            {
                _logger.LogWarning(ex, "Connection check failed");
            }

            try
            {
                await Task.Delay(Interval, _timeProvider, stoppingToken);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    #endregion Overrides
    #endregion Methods
}
