/*
 * Contract for one async lookup of a contract's shares outstanding, whose result can be null.
 */
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ISharesOutstandingManager
{
    Task<long?> GetSharesOutstandingAsync(ContractDto contract, CancellationToken cancellationToken = default);
}
