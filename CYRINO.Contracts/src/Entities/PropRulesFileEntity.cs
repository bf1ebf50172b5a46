/*
 * Root of a prop rules file: the account list, empty by default.
 */
namespace CYRINO.Contracts.Entities;

public class PropRulesFileEntity
{
    public List<PropAccountEntity> Accounts { get; set; } = [];
}
