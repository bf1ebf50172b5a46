/*
 * Contract to get and save the one Flex import state entity.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IFlexImportStateRepository
{
    FlexImportStateEntity Get();
    void Save(FlexImportStateEntity state);
}
