/*
 * Records exposure to one symbol and its side, a buy when IsBuy is true.
 */
namespace CYRINO.Contracts.Entities;

public class PropExposureEntity
{
    public string Symbol { get; set; } = string.Empty;
    public bool IsBuy { get; set; }
}
