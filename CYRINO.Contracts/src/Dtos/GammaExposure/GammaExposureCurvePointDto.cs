/*
 * Holds one point on a curve: a price and its value.
 */
namespace CYRINO.Contracts.Dtos.GammaExposure;

public class GammaExposureCurvePointDto
{
    public double Price { get; set; }
    public double Value { get; set; }
}
