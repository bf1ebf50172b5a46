/*
 * Contract to get and save the single patch-notes state entity.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IPatchNotesRepository
{
    PatchNotesStateEntity Get();
    void Save(PatchNotesStateEntity state);
}
