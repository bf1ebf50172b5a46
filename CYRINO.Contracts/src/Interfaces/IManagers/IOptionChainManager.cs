using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Requests.Options;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Option chains: expirations first, then one expiry's strikes.
/// </summary>
public interface IOptionChainManager
{
    /// <summary>
    /// The expirations for the underlying; GetChainAsync takes one of them through its request.
    /// </summary>
    Task<IReadOnlyList<OptionExpirationDto>> GetExpirationsAsync(ContractDto underlying, CancellationToken cancellationToken = default);

    /// <summary>
    /// The chain's strike skeleton — one list fetch for the expiry, no per-strike broker traffic.
    /// Model Greeks, IV, and live marks are fetched by the page per visible strike independently,
    /// so opening the page no longer fires 32 concurrent model-option requests and no one cell's
    /// failed Greeks read can cost another cell its line.
    /// </summary>
    Task<OptionChainDto> GetChainAsync(GetOptionChainRequest request, CancellationToken cancellationToken = default);
}
