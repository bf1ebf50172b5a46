/*
 * Starts a helper program with dotnet on a loopback port and blocks until that port accepts a
 * connection. The port comes from briefly binding a listener to port 0. The dll path is built from
 * the test output folder's configuration and framework names. Dispose kills the whole process
 * tree.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace CYRINO.Tests;

/// <summary>Runs a stand-in from stubs/ (built with the tests) on a free loopback port until disposed.</summary>
public sealed class StubProcess : IDisposable
{
    private readonly Process _process;

    public StubProcess(string name)
    {
        // Binding to port 0 lets the OS pick an unused port, which is read back and then released
        // for the child to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        // The test output sits in tests/CYRINO.Tests/bin/<Configuration>/<tfm>/.
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Five parents up from the framework folder reaches the repository root: the framework,
        // configuration, bin, CYRINO.Tests and tests folders.
        var root = output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var stub = Path.Combine(root, "stubs", name, "bin", output.Parent.Name, output.Name, name + ".dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [stub, Port.ToString()])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        // Output is read and discarded, so the child can't stall on a full redirected pipe.
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();

        // After a failed connect, waits 100 ms and retries, up to 100 times. Once the attempts run
        // out or the child exits, the SocketException escapes and the constructor throws.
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

    public void Dispose()
    {
        // Kill(true) also ends child processes, not just the dotnet host.
        _process.Kill(true);
        _process.Dispose();
    }
}
