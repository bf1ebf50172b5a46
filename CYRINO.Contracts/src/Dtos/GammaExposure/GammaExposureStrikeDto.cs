/*
 * Holds call and put open interest and exposure for one strike. NetExposure is their sum, computed
 * on each read.
 */
namespace CYRINO.Contracts.Dtos.GammaExposure;

public class GammaExposureStrikeDto
{
    public double Strike { get; set; }
    public decimal CallOpenInterest { get; set; }
    public decimal PutOpenInterest { get; set; }
    public double CallExposure { get; set; }
    public double PutExposure { get; set; }
    public double NetExposure => CallExposure + PutExposure;
}
