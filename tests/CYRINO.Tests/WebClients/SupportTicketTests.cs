using System.Net.Http.Headers;
using System.Text.Json.Nodes;
using CYRINO.App.Services;
using CYRINO.Contracts.Dtos.Tickets;
using CYRINO.Tests.NewsWidgets;

namespace CYRINO.Tests.WebClients;

[Collection(nameof(NewsWidgetsCollection))]
public sealed class SupportTicketTests(WebServicesFixture services)
{
    [Fact]
    public async Task Ticket_sent_with_the_account_token_is_kept_for_that_account()
    {
        var token = await services.SignInAsync();
        var support = new SupportApiClient(SupportApiClient.CreateHttpClient());
        var ticket = new SupportTicketDto { Type = "bug", Title = "Chart freezes", Body = "After a reconnect.", AppVersion = "1.2.3", OperatingSystem = "Linux" };

        var sent = await support.CreateTicketAsync(ticket, token);
        Assert.Equal(201, sent.StatusCode);
        Assert.Equal(401, (await support.CreateTicketAsync(ticket, null)).StatusCode);

        using var http = new HttpClient();
        http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var kept = JsonNode.Parse(await http.GetStringAsync(services.BaseUrl + "/trading-desk.example/api/support/tickets"))!.AsArray().Single()!;
        Assert.Equal(("Chart freezes", "bug", (int)JsonNode.Parse(sent.Body)!["number"]!), ((string)kept["title"]!, (string)kept["type"]!, (int)kept["number"]!));
    }
}
