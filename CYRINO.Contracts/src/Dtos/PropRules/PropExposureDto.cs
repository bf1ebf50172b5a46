/*
 * The side, buy or sell, that an account holds in one symbol.
 */
namespace CYRINO.Contracts.Dtos.PropRules;

public class PropExposureDto
{
    public string Account { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public bool IsBuy { get; set; }
}
