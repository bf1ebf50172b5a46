using CYRINO.Contracts.Dtos.Flex;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Flex statement import, run by a background loop or on demand.
/// </summary>
public interface IFlexImportManager
{
    /// <summary>
    /// Raised after each import run completes, with the status already updated — the page's fallback
    /// for noticing a run it didn't ask for, since <see cref="ImportNowAsync"/> reports its own
    /// result through its return value and would double-fire against this.
    /// </summary>
    event Action StatusChanged;
    /// <summary>
    /// GetStatus is a synchronous snapshot that StatusChanged refreshes.
    /// </summary>
    FlexImportStatusDto GetStatus();
    /// <summary>
    /// RunAsync runs until stoppingToken is cancelled. ImportNowAsync triggers one run outside that
    /// loop.
    /// </summary>
    Task RunAsync(CancellationToken stoppingToken);
    Task ImportNowAsync(CancellationToken cancellationToken = default);
}
