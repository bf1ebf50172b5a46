namespace CYRINO.Contracts.Requests.Ctrader;

/// <summary>
/// The credentials of the user's own cTrader app, saved as the chosen own app.
/// </summary>
public class SaveCtraderOwnAppRequest
{
    /// <summary>
    /// No defaults. RedirectPort is nullable so a port may be omitted.
    /// </summary>
    public string ClientId { get; set; }
    public string ClientSecret { get; set; }
    public int? RedirectPort { get; set; }
}
