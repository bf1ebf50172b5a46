namespace CYRINO.Contracts.Dtos.Ctrader;

// The Open API app a sign-in uses, with the redirect its local listener answers on.
public class CtraderAppDto
{
    public string ClientId { get; set; } = string.Empty;
    public string ClientSecret { get; set; } = string.Empty;
    public int RedirectPort { get; set; }
    public string RedirectUri { get; set; } = string.Empty;
}
