/*
 * Exercises the news widget's view model and the X news source against the web services supplied
 * by WebServicesFixture. The collection attribute gives every test here that fixture. The feed
 * test runs on the UI thread: it builds the feed client, archive, poller and news manager by hand
 * around a NewsDesk, then drives the view model from linked symbol to opened article. The X tests
 * share FollowChartguyAsync, which connects an account manager and adds one handle. They then
 * check the first post's article body, that removing the handle ends its timeline stream, and that
 * the source's availability follows the connection.
 */
using CYRINO.App.Stores;
using CYRINO.App.Widgets.News;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using CYRINO.Contracts.Requests.News;
using CYRINO.Contracts.Requests.X;
using CYRINO.Domain.Managers;
using CYRINO.Domain.NewsSources;
using CYRINO.Feeds;
using CYRINO.Repository.Repositories;
using CYRINO.Sec;
using CYRINO.Tests.Domain;
using CYRINO.Tests.WebClients;
using CYRINO.X;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.NewsWidgets;

[Collection(nameof(NewsWidgetsCollection))]
public class NewsWidgetTests(WebServicesFixture services)
{
    [Fact]
    public Task The_linked_symbols_feed_headlines_list_and_open_in_the_reader() => NewsDesk.OnUiThread(async () =>
    {
        // Fails early if the fixture did not start its web services.
        Assert.NotNull(services.BaseUrl);
        var desk = new NewsDesk();
        var feeds = new FeedClient(FeedClient.CreateHttpClient(), TimeProvider.System);
        var archive = new NewsArchiveManager(new NewsArchiveRepository(Directory.CreateTempSubdirectory().FullName), desk.Settings,
            TimeProvider.System, NullLogger<NewsArchiveManager>.Instance);
        var poller = new NewsFeedPoller(feeds, new SecApiClient(SecApiClient.CreateHttpClient(), TimeProvider.System), archive, desk.Messages,
            desk.Settings, TimeProvider.System, NullLogger<NewsFeedPoller>.Instance);
        var news = new NewsManager([new FeedNewsSource(poller, feeds, desk.Settings, NullLogger<FeedNewsSource>.Instance)], archive,
            TimeProvider.System, NullLogger<NewsManager>.Instance);
        // Linking a contract in the red group should switch the view model into linked mode for
        // that symbol.
        desk.Links.Set(LinkGroup.Red, new ContractDto { Symbol = "AAPL", SecurityType = "STK", ConId = 265598, Exchange = "SMART", Currency = "USD" });
        var vm = new NewsViewModel(news, Fake<IContractManager>.Create().Object, Fake<INewsTickerManager>.Create().Object, desk.Connection,
            Fake<INewsAlertManager>.Create().Object, desk.Settings,
            new XAccountManager(desk.Repository, Fake<IXApiClient>.Create().Object, TimeProvider.System, NullLogger<XAccountManager>.Instance),
            desk.Links, desk.DisplayTime, TimeProvider.System, new SettingsNavigator(), NullLogger<NewsViewModel>.Instance);

        // Rows arrive from the feed poller asynchronously, so the test waits for the first one.
        await NewsDesk.Until(() => vm.Rows.Count > 0);
        Assert.True(vm.IsLinkedMode);
        // Expects a provider labelled SEC to be listed and already selected.
        Assert.Contains(vm.Providers, x => x.Label == "SEC" && x.IsSelected);
        Assert.All(vm.Rows, x => Assert.Equal("lt", x.Headline.SourceId));

        // Opening a row shows the article pane at once; its content loads in the background.
        vm.OpenRow(vm.Rows[0]);
        Assert.True(vm.HasArticle);
        await NewsDesk.Until(() => !vm.IsArticleLoading);
        // Once loading ends, the article title is expected to equal the row's text.
        Assert.Equal(vm.Rows[0].Text, vm.ArticleTitle);
        vm.Dispose();
    });

    [Fact]
    public async Task An_X_post_opens_with_its_text()
    {
        Assert.NotNull(services.BaseUrl);
        var (accounts, poller, archive) = await FollowChartguyAsync(TimeProvider.System);
        var news = new NewsManager([new XNewsSource(accounts, poller, NullLogger<XNewsSource>.Instance)], archive,
            TimeProvider.System, NullLogger<NewsManager>.Instance);

        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(30));
        // Takes the first headline from every provider the manager reports. The 30-second token
        // bounds the wait and cancelling it then ends the subscription.
        var post = await news.SubscribeHeadlinesAsync(new SubscribeNewsRequest { Providers = await news.GetProvidersAsync() }, stop.Token).FirstAsync();
        await stop.CancelAsync();
        var article = await news.GetArticleAsync(post);
        // The article body is expected to be the post's summary, or its headline when there is no
        // summary.
        Assert.Equal(post.Summary ?? post.Headline, article?.Body);
    }

    [Fact]
    public async Task Removing_a_watched_X_account_ends_its_stream()
    {
        Assert.NotNull(services.BaseUrl);
        // QuickTime shortens the poller's waits to 50 ms, so repeated polls follow quickly.
        var (accounts, poller, _) = await FollowChartguyAsync(new QuickTime());

        // A stream left open after the removal runs into this token and throws.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        await using var posts = poller.WatchAsync("chartguy", stop.Token).GetAsyncEnumerator();
        // The stream must deliver at least one post before the account is removed.
        Assert.True(await posts.MoveNextAsync());
        accounts.RemoveAccount("chartguy");
        // Drains the stream; the test passes only if it ends on its own after the removal.
        while (await posts.MoveNextAsync()) { }
    }

    /// <summary>X connected on the web stand-in, following @chartguy, with a poller on <paramref name="time"/>.</summary>
    private static async Task<(XAccountManager, XTimelinePoller, NewsArchiveManager)> FollowChartguyAsync(TimeProvider time)
    {
        var desk = new NewsDesk();
        var client = new XApiClient(XApiClient.CreateHttpClient(), TimeProvider.System);
        var accounts = new XAccountManager(desk.Repository, client, TimeProvider.System, NullLogger<XAccountManager>.Instance);
        await accounts.ConnectAsync(new ConnectXRequest { AuthToken = "0123456789abcdef0123456789abcdef01234567" });
        await accounts.AddAccountAsync(new AddXAccountRequest { Handle = "chartguy" });
        var archive = new NewsArchiveManager(new NewsArchiveRepository(Directory.CreateTempSubdirectory().FullName), desk.Settings,
            TimeProvider.System, NullLogger<NewsArchiveManager>.Instance);
        // Only the poller runs on the given clock. The client and the account manager stay on
        // system time, so QuickTime shortens just the poller's waits.
        return (accounts, new XTimelinePoller(client, accounts, archive, desk.Messages, desk.Settings, time, NullLogger<XTimelinePoller>.Instance), archive);
    }

    [Fact]
    public async Task X_source_is_unavailable_before_connecting_and_after_disconnect()
    {
        Assert.NotNull(services.BaseUrl);
        var x = new XAccountManager(new NewsDesk().Repository, new XApiClient(XApiClient.CreateHttpClient(), TimeProvider.System),
            TimeProvider.System, NullLogger<XAccountManager>.Instance);
        // The timeline poller is a bare fake, since availability here depends only on the account
        // manager's connection.
        var source = new XNewsSource(x, Fake<IXTimelinePoller>.Create().Object, NullLogger<XNewsSource>.Instance);
        Assert.False(source.IsAvailable);

        await x.ConnectAsync(new ConnectXRequest { AuthToken = "0123456789abcdef0123456789abcdef01234567" });
        Assert.True(source.IsAvailable);
        x.Disconnect();
        Assert.False(source.IsAvailable);
    }
}
