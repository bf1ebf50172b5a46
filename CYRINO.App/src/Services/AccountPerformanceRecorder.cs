using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Hosting;

namespace CYRINO.App.Services;

/// <summary>
/// The background job that records the account's performance through the account performance manager.
/// </summary>
public class AccountPerformanceRecorder : BackgroundService
{
    #region Fields

    /// <summary>The account performance manager.</summary>
    private readonly IAccountPerformanceManager _accountPerformanceManager;

    #endregion Fields

    #region Constructor

    /// <summary>Initializes a new instance of the <see cref="AccountPerformanceRecorder"/> class.</summary>
    /// <param name="accountPerformanceManager">The account performance manager.</param>
    public AccountPerformanceRecorder(IAccountPerformanceManager accountPerformanceManager)
    {
        _accountPerformanceManager = accountPerformanceManager;
    }

    #endregion Constructor

    #region Methods

    #region Overrides

    /// <summary>
    /// The job's whole lifetime is the manager's recording task: when that task completes or
    /// faults, the background service ends with it.
    /// </summary>
    protected override Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // The host's stopping token goes straight through, so shutdown stops recording only if the
        // manager honours cancellation.
        return _accountPerformanceManager.RecordAsync(stoppingToken);
    }

    #endregion Overrides
    #endregion Methods
}
