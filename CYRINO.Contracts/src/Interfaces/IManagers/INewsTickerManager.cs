using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The page's ticker-column lookup — one typed ticker resolved to the stock the headline
/// pane can filter by conId: the first PRIMEXCH who IS the user's account,
/// else the first STK/IND with one. Read-only, and connection-backed, like GetDetailsAsync.
/// </summary>
public interface INewsTickerManager
{
    /// <summary>
    /// Returns null when the ticker resolves to no stock, so the pane has nothing to filter by.
    /// </summary>
    Task<ContractDto?> ResolveAsync(string ticker, CancellationToken cancellationToken = default);
}
