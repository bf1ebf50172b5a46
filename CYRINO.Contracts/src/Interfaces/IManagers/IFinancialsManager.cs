/*
 * Fetches financial data for one contract as a single awaitable result, cancellable through the
 * optional token.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Fundamentals;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IFinancialsManager
{
    Task<FinancialsDto> GetFinancialsAsync(ContractDto contract, CancellationToken cancellationToken = default);
}
