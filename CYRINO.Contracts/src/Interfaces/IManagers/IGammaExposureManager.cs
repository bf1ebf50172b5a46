using CYRINO.Contracts.Dtos.GammaExposure;
using CYRINO.Contracts.Requests.GammaExposure;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Gamma exposure per underlying; progress reporting is optional.
/// </summary>
public interface IGammaExposureManager
{
    /// <summary>
    /// Calculates gamma exposure from the underlying's upcoming option-chain OI and live price.
    /// The Black-Scholes gammas come from broker model-option computations and the chain
    /// from the per-month queries — the progress callback carries only the month count already
    /// bounded by <paramref name="request"/>.MonthsAhead, clamped to the broker's chain months.
    /// </summary>
    Task<GammaExposureDto> GetGammaExposureAsync(GetGammaExposureRequest request, IProgress<GammaExposureProgressDto>? progress = null, CancellationToken cancellationToken = default);
}
