/*
 * Contract to load all alert entities as a list and save them back.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IPriceAlertRepository
{
    List<PriceAlertEntity> Get();
    void Save(IReadOnlyList<PriceAlertEntity> alerts);
}
