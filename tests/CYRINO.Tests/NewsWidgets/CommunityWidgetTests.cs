/*
 * Drives the community widget end to end on the headless UI thread. An IAppAccountManager whose
 * answers are set per method name feeds a real CommunityManager and CommunityViewModel, using an
 * access token from the web services fixture. The test logs in, creates a community with a random
 * name and the first tag, and sends a chat message, checking each step in turn.
 */
using CYRINO.App.Widgets.Community;
using CYRINO.Community;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.AppAccount;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.NewsWidgets;

[Collection(nameof(NewsWidgetsCollection))]
public class CommunityWidgetTests(WebServicesFixture services)
{
    /// <summary>The app-account sign-in lives in the program; here it hands out a session the stand-in issued.</summary>
    [Fact]
    public Task A_signed_in_member_creates_a_community_and_chats_in_it() => NewsDesk.OnUiThread(async () =>
    {
        var token = await services.SignInAsync();
        // Stays null until LogInAsync runs, and GetUsername reads this captured variable, so it
        // returns whatever email the view model logged in with.
        string? user = null;
        var (account, fake) = Fake<IAppAccountManager>.Create();
        fake.Answers[nameof(IAppAccountManager.GetUsername)] = _ => user!;
        // Stores the request's Email in user while it builds the result, so later GetUsername
        // calls see it.
        fake.Answers[nameof(IAppAccountManager.LogInAsync)] = args =>
            Task.FromResult(new AccountLogInResultDto { Username = user = ((AccountLogInRequest)args[0]!).Email });
        // Community API calls get the token the services fixture issued at sign-in.
        fake.Answers[nameof(IAppAccountManager.GetAccessTokenAsync)] = _ => Task.FromResult(new AccountAccessTokenDto { AccessToken = token });
        var community = new CommunityManager(new CommunityApiClient(CommunityApiClient.CreateHttpClient()), account, TimeProvider.System,
            NullLogger<CommunityManager>.Instance);
        var vm = new CommunityViewModel(community, account, new NewsDesk().DisplayTime, NullLogger<CommunityViewModel>.Instance);
        Assert.False(vm.IsLoggedIn);

        vm.AccountEmail = "member@example.com";
        vm.Password = "correct-horse";
        await vm.LogInCommand.ExecuteAsync(null);
        Assert.True(vm.IsLoggedIn);

        await vm.ShowCreateCommand.ExecuteAsync(null);
        // Six hex characters from a Guid keep the name distinct across runs against the same
        // service.
        var name = "Tape readers " + Guid.NewGuid().ToString("N")[..6];
        vm.NewName = name;
        vm.NewTag = vm.CreateTagOptions[0];
        await vm.CreateCommand.ExecuteAsync(null);
        Assert.True(vm.IsChatPage);
        Assert.Equal(name, vm.Selected!.Name);

        vm.Draft = "First print of the day";
        await vm.SendCommand.ExecuteAsync(null);
        // The sent message shows up asynchronously, so the test polls up to 300 times, 50 ms
        // apart, before it asserts.
        await NewsDesk.Until(() => vm.Messages.Any(x => x.Text == "First print of the day"));
        Assert.Contains(vm.MyCommunities, x => x.Id == vm.Selected!.Id);
        vm.Dispose();
    });
}
