using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// Instrument lookup - the part of a broker client the charts window needs before any data
/// flows: resolving a query to a concrete contract and the instrument search.
/// </summary>
public interface IInstrumentClient
{
    /// <summary>Resolves a query to the matching contracts.</summary>
    Task<IReadOnlyList<ContractDetailsDto>> SearchContractsAsync(ContractDto query, CancellationToken cancellationToken = default);

    /// <summary>
    /// Instrument search: free-text query over the symbol catalog. Unlike <see cref="SearchContractsAsync"/>, this
    /// is a substring search (of "XA" it returns "XAUUSD", "XAGUSD", "XAU"…), not an exact match.
    /// </summary>
    Task<IReadOnlyList<ContractDetailsDto>> SearchInstrumentsAsync(InstrumentSearchDto query, CancellationToken cancellationToken = default);
}
