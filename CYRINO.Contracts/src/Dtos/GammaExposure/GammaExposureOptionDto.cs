/*
 * Holds one option's strike, right, and optional gamma, implied volatility and open interest.
 */
namespace CYRINO.Contracts.Dtos.GammaExposure;

public class GammaExposureOptionDto
{
    public double Strike { get; set; }
    public string Right { get; set; } = string.Empty;
    public double? Gamma { get; set; }
    public double? ImpliedVolatility { get; set; }
    public decimal? OpenInterest { get; set; }
}
