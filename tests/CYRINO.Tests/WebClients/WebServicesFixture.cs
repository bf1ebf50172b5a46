using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json.Nodes;

namespace CYRINO.Tests.WebClients;

/// <summary>Runs the web services stand-in on a free loopback port and points LT_SERVICES_URL at it.</summary>
public sealed class WebServicesFixture : IDisposable
{
    private readonly Process _process;

    public WebServicesFixture()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://127.0.0.1:{port}";

        var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
        var root = output.Parent!.Parent!.Parent!.Parent!.Parent!.FullName;
        var stub = Path.Combine(root, "stubs", "WebServices", "bin", output.Parent.Name, output.Name, "WebServices.dll");
        _process = Process.Start(new ProcessStartInfo("dotnet", [stub, port.ToString()])
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        })!;
        _process.OutputDataReceived += (_, _) => { };
        _process.ErrorDataReceived += (_, _) => { };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        Environment.SetEnvironmentVariable("LT_SERVICES_URL", BaseUrl);

        for (var attempt = 0; ; attempt++)
        {
            try
            {
                using var probe = new TcpClient();
                probe.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException) when (attempt < 100 && !_process.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public string BaseUrl { get; }

    /// <summary>Registers a site account (code from the stand-in's outbox) and returns a live access token.</summary>
    public async Task<string> SignInAsync()
    {
        using var http = new HttpClient { BaseAddress = new Uri(BaseUrl + "/accounts-portal.example/accounts/api/") };
        var email = $"trader{Guid.NewGuid():N}@example.com";
        var registration = await (await http.PostAsJsonAsync("registrations", new { email, password = "correct-horse" })).Content.ReadFromJsonAsync<JsonObject>();
        var code = await http.GetStringAsync($"{BaseUrl}/mail/{email}");
        (await http.PostAsJsonAsync($"registrations/{registration!["id"]}/verification", new { code })).EnsureSuccessStatusCode();
        var session = await (await http.PostAsJsonAsync("sessions", new { username = email, password = "correct-horse" })).Content.ReadFromJsonAsync<JsonObject>();
        return session!["accessToken"]!.GetValue<string>();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("LT_SERVICES_URL", null);
        _process.Kill(true);
        _process.Dispose();
    }
}
