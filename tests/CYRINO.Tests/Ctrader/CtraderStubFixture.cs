using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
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

    private readonly Process _process;

    public CtraderStubFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // The test output sits in tests/CYRINO.Tests/bin/<Configuration>/<tfm>/.
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var root = output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var stub = Path.Combine(root, "stubs", "Ctrader", "bin", output.Parent.Name, output.Name, "Ctrader.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [stub, Port.ToString()])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, Port);
                return;
            }
            catch (SocketException) when (attempt < 100 && !_process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public int Port { get; }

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

    public void Dispose()
    {
        _process.Kill(true);
        _process.Dispose();
    }
}
