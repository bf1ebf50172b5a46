/*
 * Contract to get a shares entry per ticker, which can be null, and to save one.
 */
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Interfaces.IRepositories;

public interface ISharesOutstandingRepository
{
    SharesOutstandingEntity? Get(string ticker);
    void Save(string ticker, SharesOutstandingEntity entry);
}
