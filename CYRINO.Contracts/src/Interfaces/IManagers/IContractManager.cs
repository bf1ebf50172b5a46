using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Requests.Contracts;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Contract lookup: open search, exact match, ticker resolution and the recent-contracts list.
/// </summary>
public interface IContractManager
{
    /// <summary>
    /// Broker reference/symbol search — the open-ended path, for when the user has not
    /// named one concrete contract. Capped at 16 full results (derivative chains fill IB
    /// search), so resolving a typed ticker with this is the partial-match bug: MKOR's
    /// first 16 matches held no MKOR line at all.
    /// </summary>
    Task<IReadOnlyList<ContractDetailsDto>> SearchAsync(ContractSearchRequest request, CancellationToken cancellationToken = default);

    /// <summary>The quick-find box's per-keystroke stock lookup.</summary>
    Task<IReadOnlyList<ContractDetailsDto>> SearchSymbolAsync(string symbol, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every contract matching the given details — the resolver behind <c>GET /app/api/contracts</c>,
    /// where LTRD's library calls pin the stock or future exactly, conId included. Exchange-scoped:
    /// the America default is an OpEra product-scope decision (IB answers everywhere), so foreign
    /// listings surface when the library names their exchange.
    /// </summary>
    Task<IReadOnlyList<ContractDetailsDto>> FindAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns one details object, not a list. A contract that is not fully pinned has no nullable
    /// result to fall back on.
    /// </summary>
    Task<ContractDetailsDto> GetDetailsAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// The quick-find box's pick: a STK or IND holder of the ticker, resolved in one round trip,
    /// SMART-pinned and carrying its primary listing for SMART itself — display, and the live
    /// adapters' route. Null when the ticker names no equity.
    /// </summary>
    Task<ContractDto?> ResolveTickerAsync(string ticker, CancellationToken cancellationToken = default);

    /// <summary>
    /// GetRecentContracts is synchronous and local. AddRecentContract feeds it and returns nothing.
    /// </summary>
    IReadOnlyList<ContractDto> GetRecentContracts();
    void AddRecentContract(ContractDto contract);
}
