/*
 * An own Open API app's credentials; RedirectPort is optional here, unlike in CtraderAppDto.
 */
namespace CYRINO.Contracts.Dtos.Ctrader;

public class CtraderOwnAppDto
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public int? RedirectPort { get; set; }
}
