using System.Net;
using System.Net.Sockets;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Http;
using CYRINO.Ctrader.Auth;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ctrader;

// LT_SERVICES_URL (set by the web stand-in fixture) is process-wide, so this runs apart from the other stand-in tests.
[CollectionDefinition("CtraderSignIn", DisableParallelization = true)]
public sealed class CtraderSignInCollection;

/// <summary>The own-app sign-in: browser redirect to the localhost listener, token exchange and refresh, account list.</summary>
[Collection("CtraderSignIn")]
public sealed class CtraderAuthTests(CtraderStubFixture stub)
    : IClassFixture<WebServicesFixture>, IClassFixture<CtraderStubFixture>
{
    /// <summary>
    /// Bounds each wait so a redirect that never arrives fails the test rather than hanging it.
    /// </summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Port 0 lets the OS pick a free loopback port. The listener is stopped straight away so the
    /// auth client can bind that port.
    /// </summary>
    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static CtraderAuthClient CreateAuth() => new(CtraderAuthClient.CreateHttpClient(), NullLogger<CtraderAuthClient>.Instance);

    [Fact]
    public async Task Sign_in_takes_the_code_of_the_redirect_after_an_error_one()
    {
        var port = FreePort();
        using var browser = new HttpClient();
        Task<HttpStatusCode>? denied = null;
        // The callback stands in for opening the browser. It must return before the redirects are
        // sent, so the requests run on their own task.
        var code = await CreateAuth().ReceiveCodeAsync(port, () =>
        {
            denied = Task.Run(async () =>
            {
                // The error redirect is expected to get 400 while the listener goes on waiting for
                // a usable redirect.
                var status = (await browser.GetAsync($"http://localhost:{port}/callback?error=access_denied")).StatusCode;
                // The code arrives percent-encoded as ab%2Fc and must come back decoded as "ab/c".
                await browser.GetAsync($"http://localhost:{port}/callback?code=ab%2Fc&state=x");
                return status;
            });
            return Task.CompletedTask;
        }).WaitAsync(Wait);

        Assert.Equal("ab/c", code);
        Assert.Equal(HttpStatusCode.BadRequest, await denied!);
    }

    [Fact]
    public async Task Own_app_signs_in_refreshes_and_lists_its_accounts()
    {
        var port = FreePort();
        var app = new CtraderAppDto
        {
            ClientId = CtraderStubFixture.App.ClientId, ClientSecret = CtraderStubFixture.App.ClientSecret,
            RedirectPort = port, RedirectUri = CtraderAuthHelpers.GetRedirectUri(port),
        };
        var auth = CreateAuth();
        using var browser = new HttpClient();
        var code = await auth.ReceiveCodeAsync(port, () =>
        {
            _ = browser.GetAsync(LoggingHttpHandler.MapServiceUrl(CtraderAuthHelpers.GetAuthorizationUri(app, allowTrading: true)));
            return Task.CompletedTask;
        }).WaitAsync(Wait);

        var token = await auth.ExchangeCodeAsync(app, code);
        var refreshed = await auth.RefreshAsync(app, token.RefreshToken);
        Assert.Equal(CtraderStubFixture.AccessToken, refreshed!.AccessToken);
        // Exchanging the same code a second time must fail as an auth error, so a code is good for
        // one exchange only.
        var reused = await Assert.ThrowsAsync<BrokerRequestException>(() => auth.ExchangeCodeAsync(app, code));
        Assert.Equal(BrokerErrorKind.Auth, reused.Kind);

        // The refreshed access token must be accepted for listing the app's two demo accounts.
        var accounts = await stub.CreateClient().GetAccountsAsync(app, refreshed.AccessToken).WaitAsync(Wait);
        Assert.Equal([40001L, 40002L], accounts.Select(x => x.AccountId));
    }
}
