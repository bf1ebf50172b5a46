/*
 * Carries a gamma exposure result for one underlying and expiration. It holds the spot price,
 * per-strike rows, call and put totals, optional flip and magnet levels with a magnet curve,
 * counts of options requested and received, and the read time.
 */
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Dtos.GammaExposure;

public class GammaExposureDto
{
    public ContractDto Underlying { get; set; } = new();
    public double SpotPrice { get; set; }
    public string Expiration { get; set; } = string.Empty;
    public IReadOnlyList<GammaExposureStrikeDto> Strikes { get; set; } = Array.Empty<GammaExposureStrikeDto>();
    public double CallExposure { get; set; }
    public double PutExposure { get; set; }
    /// <summary>
    /// Computed on each read rather than stored, so 120 and -80 give 40.
    /// </summary>
    public double NetExposure => CallExposure + PutExposure;
    public double? GammaFlip { get; set; }
    public double? Magnet { get; set; }
    public IReadOnlyList<GammaExposureCurvePointDto> MagnetCurve { get; set; } = Array.Empty<GammaExposureCurvePointDto>();
    public int OptionsRequested { get; set; }
    public int OptionsReceived { get; set; }
    public DateTimeOffset ReadAt { get; set; }
}
