using CYRINO.Contracts.Dtos.Ctrader;

namespace CYRINO.Contracts.Requests.Connection;

/// <summary>
/// AccountId is required to connect. IsLive is ignored when App is the user's own.
/// </summary>
public class CTraderConnectRequest
{
    /// <summary>The cTID-scoped account's ctidTraderAccountId. Required to connect.</summary>
    public long AccountId { get; set; }

    /// <summary>
    /// The account family for accounts the bundled app can see. Ignored when the app is the user's
    /// own, because a user app's accounts may be either family and their trading engine is chosen
    /// by <see cref="App"/>.
    /// </summary>
    public bool IsLive { get; set; }

    /// <summary>
    /// The user's own cTrader app. Null means the bundled app, and the login's recorded source is
    /// what keeps the bundled app's own tokens from being paired with it.
    /// </summary>
    public CtraderAppDto App { get; set; }

    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public string AccessToken { get; set; } = string.Empty;
}
