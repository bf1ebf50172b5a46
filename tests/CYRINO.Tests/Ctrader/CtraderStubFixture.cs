using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Ctrader;
using CYRINO.Ctrader.Transport;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ctrader;

/// <summary>Runs the cTrader Open API stand-in (built with the tests) on a free loopback port.</summary>
public sealed class CtraderStubFixture : IDisposable
{
    // The demo app and account in stubs/ctrader-apps.json.
    public static readonly CtraderAppDto App = new() { ClientId = "1001_local-stand-in-app", ClientSecret = "local-stand-in-secret" };
    public const string AccessToken = "local-access-token-1";
    public const long AccountId = 40001;

    private readonly StubProcess _stub = new("Ctrader");

    public int Port => _stub.Port;

    /// <summary>The client as Program.cs builds it, with LT_CTRADER_ENDPOINT pointing at the stand-in.</summary>
    public CtraderApiClient CreateClient() => new(
        TcpStreamFactory.FromEnvironment(name => name == "LT_CTRADER_ENDPOINT" ? $"127.0.0.1:{Port}" : null),
        TimeProvider.System,
        NullLogger<CtraderApiClient>.Instance);

    public static BrokerConnectRequest Request(string accessToken = AccessToken)
    {
        var request = BrokerConnectRequest.ForCtrader(AccountId, isLive: false);
        request.CTrader.App = App;
        request.CTrader.AccessToken = accessToken;
        return request;
    }

    public void Dispose() => _stub.Dispose();
}
