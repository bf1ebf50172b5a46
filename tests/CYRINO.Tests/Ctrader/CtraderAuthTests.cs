using System.Net;
using System.Net.Sockets;
using CYRINO.Ctrader.Auth;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ctrader;

/// <summary>The browser sign-in's redirect to the app's localhost listener.</summary>
public sealed class CtraderAuthTests
{
    [Fact]
    public async Task Sign_in_takes_the_code_of_the_redirect_after_an_error_one()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var auth = new CtraderAuthClient(CtraderAuthClient.CreateHttpClient(), NullLogger<CtraderAuthClient>.Instance);
        using var browser = new HttpClient();
        Task<HttpStatusCode>? denied = null;
        var code = await auth.ReceiveCodeAsync(port, () =>
        {
            denied = Task.Run(async () =>
            {
                var status = (await browser.GetAsync($"http://localhost:{port}/callback?error=access_denied")).StatusCode;
                await browser.GetAsync($"http://localhost:{port}/callback?code=ab%2Fc&state=x");
                return status;
            });
            return Task.CompletedTask;
        }).WaitAsync(TimeSpan.FromSeconds(20));

        Assert.Equal("ab/c", code);
        Assert.Equal(HttpStatusCode.BadRequest, await denied!);
    }
}
