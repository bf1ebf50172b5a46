using System.Xml;
using CYRINO.Cnn;
using CYRINO.Community;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Community;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Feeds;
using CYRINO.ForexFactory;
using CYRINO.Nasdaq;
using CYRINO.Sec;
using CYRINO.X;
using CYRINO.Yahoo;

namespace CYRINO.Tests.WebClients;

/// <summary>Each client once against the web stand-in, reached through LT_SERVICES_URL (clients built without a logger).</summary>
public sealed class WebClientTests(WebServicesFixture services) : IClassFixture<WebServicesFixture>
{
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.UtcNow);
    // A Thursday one to two weeks back: weekly jobless claims at 08:30 New York.
    private static readonly DateOnly Thursday = Today.AddDays(-(((int)Today.DayOfWeek - 4 + 7) % 7) - 7);

    [Fact]
    public async Task Sec_reads_shares_financials_and_current_filings()
    {
        var sec = new SecApiClient(SecApiClient.CreateHttpClient(), TimeProvider.System);
        var ciks = await sec.GetTickerCiksAsync();
        Assert.Equal(320193, ciks["AAPL"]);
        Assert.NotEmpty((await sec.GetSharesOutstandingFactsAsync(320193))!);
        Assert.NotNull(await sec.GetCompanyFinancialFactsAsync(320193, FinancialsConstants.Concepts));
        Assert.All((await sec.GetCurrentFilingsAsync("8-K", 0))!, x => Assert.StartsWith("8-K", x.Form));
    }

    [Fact]
    public async Task Feed_is_read_then_unchanged_and_a_page_is_no_feed()
    {
        var feeds = new FeedClient(FeedClient.CreateHttpClient(), TimeProvider.System);
        var feed = await feeds.GetAsync("https://news.example/rss/AAPL");
        Assert.NotEmpty(feed.Items);
        Assert.True((await feeds.GetAsync("https://news.example/rss/AAPL", feed.Conditions)).NotModified);
        await Assert.ThrowsAsync<FeedServiceException>(() => feeds.GetAsync(feed.Items[0].Url!));
        Assert.Throws<XmlException>(() => FeedParser.Parse("<rss version=\"2.0\"><channel><item><title>cut"));
    }

    [Fact]
    public async Task Yahoo_history_and_day_page_agree()
    {
        var yahoo = new YahooApiClient(YahooApiClient.CreateHttpClient(), TimeProvider.System);
        var reported = (await yahoo.GetEarningsHistoryAsync("AAPL")).First(x => x.EpsActual != null && x.Date < Today);
        Assert.NotNull(reported.EpsEstimate);
        var page = await yahoo.GetEarningsPageAsync(reported.Date, 0);
        Assert.Equal(reported.EpsActual, page.Rows.Single(x => x.Symbol == "AAPL").EpsActual);
        Assert.Equal(1, page.First);
    }

    [Fact]
    public void Yahoo_table_without_usable_rows_throws()
    {
        Assert.Throws<YahooServiceException>(() => YahooEarningsParser.Parse("<table><tr data-testid=\"data-table-v2-row\"><td>?</td></tr></table>", Today));
        Assert.Empty(YahooEarningsParser.Parse("<p>We couldn't find any results.</p>", Today).Rows);
    }

    [Fact]
    public async Task Nasdaq_economic_and_earnings_calendars()
    {
        var nasdaq = new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System);
        var claims = (await nasdaq.GetCalendarAsync(NasdaqCalendar.Economic, Thursday)).Single(x => x.Company == "Initial Jobless Claims");
        Assert.Equal((Thursday, "08:30", EconomicImpact.Medium), (claims.Date, claims.TimeText, claims.Impact));
        Assert.NotEqual(string.Empty, claims.Actual);

        var yahoo = new YahooApiClient(YahooApiClient.CreateHttpClient(), TimeProvider.System);
        var day = (await yahoo.GetEarningsHistoryAsync("MSFT")).First(x => x.EpsActual != null && x.Date < Today).Date;
        var msft = (await nasdaq.GetCalendarInBackgroundAsync(NasdaqCalendar.Eps, day)).Single(x => x.Symbol == "MSFT");
        Assert.NotNull(msft.EpsActual);
        Assert.NotNull(msft.PriceChangePercent);
        Assert.NotEqual(CalendarEventTime.Unknown, msft.Time);
    }

    [Fact]
    public async Task ForexFactory_range_and_this_week()
    {
        var ff = new ForexFactoryApiClient(ForexFactoryApiClient.CreateHttpClient(), TimeProvider.System);
        var events = await ff.GetCalendarAsync(Thursday.AddDays(-7), Thursday);
        Assert.All(events, x => Assert.InRange(x.Date, Thursday.AddDays(-7), Thursday));
        var claims = events.Single(x => x.Company == "Initial Jobless Claims" && x.Date == Thursday);
        Assert.Equal(("USD", "08:30", EconomicImpact.Medium), (claims.TypeName, claims.TimeText, claims.Impact));
        Assert.NotNull(await ff.GetThisWeekAsync());
        Assert.True(Assert.Throws<ForexFactoryServiceException>(() => ForexFactoryApiClient.Parse("<html>Just a moment...</html>")).IsBlocked);
    }

    [Fact]
    public async Task Cnn_fear_and_greed_with_components_and_history()
    {
        var cnn = new CnnApiClient(CnnApiClient.CreateHttpClient(), TimeProvider.System);
        var reading = (await cnn.GetFearGreedAsync(Today.AddDays(-30)))!;
        Assert.Equal(FearGreedHelpers.GetBand(reading.Score!.Value), reading.Band);
        Assert.Equal(FearGreedHelpers.CnnComponents, reading.Components.Select(x => x.Component));
        Assert.All(reading.Components, x => Assert.NotNull(x.Value));
        Assert.InRange(reading.History.Count, 15, 25);
    }

    [Fact]
    public async Task X_session_profile_and_timeline_pages()
    {
        var x = new XApiClient(XApiClient.CreateHttpClient(), TimeProvider.System);
        const string authToken = "0123456789abcdef0123456789abcdef01234567";
        var session = new XSessionDto { AuthToken = authToken, Ct0 = await x.GetCsrfTokenAsync(authToken) };
        Assert.StartsWith("desk_", await x.GetViewerScreenNameAsync(session));
        Assert.Equal("chart_wizard", (await x.GetUserAsync(session, "chart_wizard")).ScreenName);

        var first = await x.GetUserTweetsAsync(null, "chart_wizard", null);
        var next = await x.GetUserTweetsAsync(null, "chart_wizard", first.BottomCursor);
        Assert.True(next.Tweets.Max(t => t.CreatedAt) < first.Tweets.Min(t => t.CreatedAt));
        await Assert.ThrowsAsync<XServiceException>(() => x.GetUserAsync(new XSessionDto { AuthToken = authToken, Ct0 = session.Ct0 }, "suspended_one"));
    }

    [Fact]
    public async Task Community_rest_and_hub_message()
    {
        var token = await services.SignInAsync();
        await using var community = new CommunityApiClient(CommunityApiClient.CreateHttpClient());
        var created = await community.CreateAsync("Tape readers", null, 1, token);
        Assert.True(created.IsSuccess);
        var received = new TaskCompletionSource<CommunityMessageDto>();
        community.MessageReceived += received.SetResult;
        Assert.True(await community.StartHubAsync(() => Task.FromResult<string?>(token)));
        Assert.True(await community.SubscribeAsync(created.Value!.Id));

        await community.SendMessageAsync(created.Value.Id, "long the open", token);
        Assert.Equal("long the open", (await received.Task.WaitAsync(TimeSpan.FromSeconds(10))).Text);
        Assert.Single((await community.GetMessagesAsync(created.Value.Id, null, 50, token)).Value!);
    }
}
