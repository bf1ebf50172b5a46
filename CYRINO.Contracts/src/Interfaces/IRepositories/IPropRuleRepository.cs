/*
 * Contract to get and save the single prop-rules file entity.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IPropRuleRepository
{
    PropRulesFileEntity Get();
    void Save(PropRulesFileEntity file);
}
