/*
 * Contract to get and save the single notes entity.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface INotesRepository
{
    NotesEntity Get();
    void Save(NotesEntity notes);
}
