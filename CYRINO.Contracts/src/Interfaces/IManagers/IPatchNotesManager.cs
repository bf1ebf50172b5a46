/*
 * Contract for patch-notes status: read it, refresh it asynchronously, and observe it through an
 * event that carries the new status.
 */
using CYRINO.Contracts.Dtos.PatchNotes;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IPatchNotesManager
{
    event Action<PatchNotesStatusDto>? StatusChanged;
    PatchNotesStatusDto Status { get; }
    Task RefreshAsync(CancellationToken cancellationToken = default);
    bool TakeIsNewVersion();
}
