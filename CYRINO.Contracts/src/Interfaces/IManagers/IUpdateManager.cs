/*
 * Contract for app updates: a status with a change event that carries it, an async check and an
 * async install.
 */
using CYRINO.Contracts.Dtos.Updates;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IUpdateManager
{
    event Action<UpdateStatusDto>? StatusChanged;
    UpdateStatusDto Status { get; }
    Task CheckAsync(CancellationToken cancellationToken = default);
    Task InstallAsync(CancellationToken cancellationToken = default);
}
