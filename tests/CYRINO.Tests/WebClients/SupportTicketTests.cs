/*
 * Sends a bug ticket through the real TicketManager and support HTTP client to the web services
 * fixture. The account manager is faked to hand out a token from a fresh sign-in, and the updater
 * is faked to report version 1.2.3. The ticket must come back successful, with a positive number
 * and no error.
 */
using CYRINO.App.Services;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Requests.Tickets;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.NewsWidgets;

namespace CYRINO.Tests.WebClients;

[Collection(nameof(NewsWidgetsCollection))]
public sealed class SupportTicketTests(WebServicesFixture services)
{
    [Fact]
    public async Task Ticket_sent_with_the_account_token_is_created()
    {
        DomainHost.UseValidators();
        // SignInAsync registers and verifies a new site account on each call, so the token always
        // belongs to a fresh account.
        var token = await services.SignInAsync();
        var (account, accountFake) = Fake<IAppAccountManager>.Create();
        accountFake.Answers[nameof(IAppAccountManager.GetAccessTokenAsync)] = _ => Task.FromResult(new AccountAccessTokenDto { AccessToken = token });
        var (updater, updaterFake) = Fake<IAppUpdater>.Create();
        updaterFake.Answers["get_CurrentVersion"] = _ => "1.2.3";
        var tickets = new TicketManager(new SupportApiClient(SupportApiClient.CreateHttpClient()), account, Fake<IMessageLogManager>.Create().Object, updater);

        var result = await tickets.CreateAsync(new CreateTicketRequest { Type = TicketType.Bug, Title = "Chart freezes", StepsToReproduce = "After a reconnect." });

        Assert.Null(result.Error);
        Assert.True(result.IsSuccess && result.Number > 0);
    }
}
