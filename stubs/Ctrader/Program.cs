// Stands in for the cTrader Open API proxy (live/demo.ctraderapi.com:5035): frames of a 4-byte big-endian length and one
// ProtoMessage over plain TCP on 127.0.0.1, built from the project's own .proto files. Apps, tokens and accounts come from
// stubs/ctrader-apps.json (shared with the web stand-in's /apps/token); symbols from symbols.json.
// Usage: dotnet run --project stubs/Ctrader [port, default 5035; 0 picks a free one] [apps file]
using System.Net;
using System.Net.Sockets;
using CtraderStub;

int port = args.Length > 0 ? int.Parse(args[0]) : 5035;
string apps = args.Length > 1 ? args[1] : FindApps(AppContext.BaseDirectory);
var broker = new Broker(Market.Load(Path.Combine(AppContext.BaseDirectory, "symbols.json")), apps);
var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"cTrader stand-in listening on 127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}");
_ = broker.RunAsync();
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    client.NoDelay = true;
    _ = new Session(client, broker).RunAsync();
}

// The apps file sits in stubs/, a parent of the build output folder.
static string FindApps(string dir)
{
    for (var d = new DirectoryInfo(dir); d is not null; d = d.Parent)
        if (File.Exists(Path.Combine(d.FullName, "ctrader-apps.json"))) return Path.Combine(d.FullName, "ctrader-apps.json");
    throw new FileNotFoundException("ctrader-apps.json not found above " + dir);
}
