using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace CYRINO.Tests.WebClients;

/// <summary>Runs the web services stand-in on a free loopback port and points LT_SERVICES_URL at it.</summary>
public sealed class WebServicesFixture : IDisposable
{
    private readonly StubProcess _stub = new("WebServices");

    public WebServicesFixture()
    {
        BaseUrl = $"http://127.0.0.1:{_stub.Port}";
        Environment.SetEnvironmentVariable("LT_SERVICES_URL", BaseUrl);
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
        _stub.Dispose();
    }
}
