/*
 * Contract to load all usage-hour entities as a mutable list and save them back.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IBetaUsageRepository
{
    List<BetaUsageHourEntity> Get();
    void Save(IReadOnlyList<BetaUsageHourEntity> hours);
}
