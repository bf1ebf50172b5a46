using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace CYRINO.Tests.Ibkr;

/// <summary>Runs the web services stand-in (built with the tests) on a free loopback port and points LT_SERVICES_URL at it.</summary>
public sealed class WebServicesFixture : IDisposable
{
    private readonly Process _process;

    public WebServicesFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var root = output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var stub = Path.Combine(root, "stubs", "WebServices", "bin", output.Parent.Name, output.Name, "WebServices.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [stub, port.ToString()]) { RedirectStandardOutput = true, RedirectStandardError = true })!;
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        Environment.SetEnvironmentVariable("LT_SERVICES_URL", $"http://127.0.0.1:{port}");

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) when (attempt < 150 && !_process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public void Dispose()
    {
        _process.Kill(true);
        _process.Dispose();
    }
}
