/*
 * Checks that GatewayProcess starts a launcher, that the gateway's API port then opens, and that
 * stopping it clears IsRunning and closes the port. The launcher is a shell script that runs the
 * stub gateway assembly on a free loopback port.
 */
using System.Net;
using System.Net.Sockets;
using CYRINO.Ibkr.Gateway;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ibkr;

public class GatewayProcessTests
{
    [Fact]
    public async Task A_started_gateway_opens_its_API_port_and_is_gone_once_stopped()
    {
        // Port 0 lets the OS choose a free port; the listener stops at once so the stub can bind
        // that port.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        // Five parents up from the test output folder is the repository root; the stub's build
        // output is found under the same configuration and target folder names.
        var stub = Path.Combine(output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName, "stubs", "IbGateway", "bin", output.Parent.Name, output.Name, "IbGateway.dll");
        var folder = Directory.CreateTempSubdirectory();
        var launcher = Path.Combine(folder.FullName, "ibgateway");
        await File.WriteAllTextAsync(launcher, $"#!/bin/sh\nexec dotnet \"{stub}\" {port}\n");
        File.SetUnixFileMode(launcher, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        var process = new GatewayProcess(NullLogger<GatewayProcess>.Instance);

        process.Start(launcher);
        // Up to 100 polls 100 ms apart give the stub about ten seconds to open the port.
        for (var i = 0; i < 100 && !await process.IsPortOpenAsync(port); i++)
            await Task.Delay(100);

        Assert.True(process.IsRunning);
        Assert.True(await process.IsPortOpenAsync(port));
        await process.StopAsync();
        Assert.False(process.IsRunning);
        Assert.False(await process.IsPortOpenAsync(port));
        folder.Delete(true);
    }
}
