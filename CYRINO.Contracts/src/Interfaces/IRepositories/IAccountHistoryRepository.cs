/*
 * Contract to get and save one history entity per account string.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface IAccountHistoryRepository
{
    AccountHistoryEntity Get(string account);
    void Save(AccountHistoryEntity history);
}
