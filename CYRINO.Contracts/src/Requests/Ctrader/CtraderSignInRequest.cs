namespace CYRINO.Contracts.Requests.Ctrader;

/// <summary>
/// Whether the sign-in also asks for trading access. Read-only consent is enough
/// for every data surface; the scope can be traded up to later without signing in again.
/// </summary>
public class CtraderSignInRequest
{
    /// <summary>
    /// Defaults to false, which requests read-only consent.
    /// </summary>
    public bool AllowTrading { get; set; }
}
