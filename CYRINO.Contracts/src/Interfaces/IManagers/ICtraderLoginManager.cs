using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Requests.Ctrader;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The cTrader cloud sign-in flow, shared between the Accounts page and the account page's
/// broker box. <c>GET /app/api/ctrader/*</c> is a <c>chapi_jwt</c> route — the login that makes
/// it reachable happens before any broker is connected, which is also what keeps the consent
/// browser session from racing a live connection for the device's single OAuth transport.
/// </summary>
public interface ICtraderLoginManager
{
    /// <summary>
    /// A synchronous snapshot of the sign-in state, answered without a network call.
    /// </summary>
    CtraderLoginStatusDto GetStatus();

    /// <summary>Opens the cTrader consent page and waits for the browser to come back signed in.</summary>
    Task<IReadOnlyList<CtraderAccountDto>> SignInAsync(CtraderSignInRequest request, Func<Uri, Task> openBrowser, CancellationToken cancellationToken = default);

    /// <summary>The cloud logins the signed-in account owns, for the Accounts page's broker box.</summary>
    Task<IReadOnlyList<CtraderAccountDto>> GetAccountsAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// The cloud login <paramref name="request"/>'s cTID account sits under, filled into
    /// <see cref="ConnectRequest.CloudLoginId"/> — what makes connecting double as the selecting.
    /// Names the failure plainly rather than forwarding the backend's generic envelope.
    /// </summary>
    Task<BrokerConnectRequest> CompleteConnectRequestAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default);

    /// <summary>The developer's own cTrader app — a saved desktop profile's app, or the store's bundled one.</summary>
    CtraderOwnAppDto GetOwnApp();

    /// <summary>
    /// Stores this device's copy of the cTrader app's registered redirect URI in the
    /// sign-in manager's own file, so the bundled store app stays untouched: the cloud login
    /// is the one that holds the app's OAuth credentials in memory, which makes the next
    /// sign-in reshake the whole cloud graph against the new app.
    /// </summary>
    void SaveOwnApp(SaveCtraderOwnAppRequest request);

    /// <summary>
    /// SignOut is synchronous and returns nothing, so it cannot report a failure.
    /// </summary>
    void SignOut();
}
