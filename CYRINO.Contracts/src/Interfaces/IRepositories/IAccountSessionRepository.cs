/*
 * Contract for a single session entity: a get that can return null, a save and a delete.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IAccountSessionRepository
{
    AccountSessionEntity? Get();
    void Save(AccountSessionEntity session);
    void Delete();
}
