using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.GammaExposure;

/// <summary>
/// Expiration uses YYYYMMDD. The default 20 strikes per side covers up to 40 strikes.
/// </summary>
public class GetGammaExposureRequest
{
    public ContractDto Underlying { get; set; } = new();

    /// <summary>The expiry to aggregate, in YYYYMMDD form.</summary>
    public string Expiration { get; set; } = string.Empty;

    /// <summary>
    /// Defaults to empty like Expiration.
    /// </summary>
    public string TradingClass { get; set; } = string.Empty;

    /// <summary>The number of the spot's nearest strikes the aggregation covers, each side.</summary>
    public int StrikesAroundSpot { get; set; } = 20;
}
