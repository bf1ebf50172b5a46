/*
 * Checks the feed, Yahoo, Nasdaq, ForexFactory and X clients against the web services fixture, and
 * checks two parsers against inline HTML. The async tests send real HTTP requests to the fixture's
 * server. The Yahoo and ForexFactory parser tests need no server and run on literal markup.
 */
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Feeds;
using CYRINO.ForexFactory;
using CYRINO.Nasdaq;
using CYRINO.X;
using CYRINO.Yahoo;

namespace CYRINO.Tests.WebClients;

/// <summary>The clients' error and branch checks, against the web stand-in reached through LT_SERVICES_URL (clients built without a logger).</summary>
public sealed class WebClientTests : IClassFixture<WebServicesFixture>
{
    /// <summary>
    /// Taken once in UTC when the class loads, so a run that crosses midnight UTC keeps the earlier
    /// day.
    /// </summary>
    private static readonly DateOnly Today = DateOnly.FromDateTime(DateTime.UtcNow);

    [Fact]
    public async Task Feed_is_read_then_unchanged_and_a_page_is_no_feed()
    {
        var feeds = new FeedClient(FeedClient.CreateHttpClient(), TimeProvider.System);
        var feed = await feeds.GetAsync("https://news.example/rss/AAPL");
        // Passing the first read's Conditions makes the second request conditional, and the server
        // must answer it as NotModified.
        Assert.True((await feeds.GetAsync("https://news.example/rss/AAPL", feed.Conditions)).NotModified);
        // The first item's link leads to a page rather than a feed, so reading it as a feed must
        // throw FeedServiceException.
        await Assert.ThrowsAsync<FeedServiceException>(() => feeds.GetAsync(feed.Items[0].Url!));
    }

    [Fact]
    public async Task Yahoo_history_and_day_page_agree()
    {
        var yahoo = new YahooApiClient(YahooApiClient.CreateHttpClient(), TimeProvider.System);
        // Picks the first history row with an actual EPS dated before today. Its Date then selects
        // the earnings day page fetched at offset 0.
        var reported = (await yahoo.GetEarningsHistoryAsync("AAPL")).First(x => x.EpsActual != null && x.Date < Today);
        Assert.NotNull(reported.EpsEstimate);
        var page = await yahoo.GetEarningsPageAsync(reported.Date, 0);
        Assert.Equal(reported.EpsActual, page.Rows.Single(x => x.Symbol == "AAPL").EpsActual);
        // With offset 0 the page's First row number is expected to be 1.
        Assert.Equal(1, page.First);
    }

    [Fact]
    public async Task Nasdaq_earnings_row_carries_estimate_eps_and_surprise_as_detail()
    {
        // The stand-in's report days follow the clock, so the latest day with a reported row is searched back from today.
        var nasdaq = new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System);
        CalendarEventDto? row = null;
        // The loop has no lower bound on day; it ends only when some earlier day yields a row with
        // an actual EPS.
        for (var day = Today.AddDays(-1); row is null; day = day.AddDays(-1))
            row = (await nasdaq.GetCalendarAsync(NasdaqCalendar.Earnings, day)).FirstOrDefault(x => x.EpsActual != null);
        // Detail must equal the helper's formatting of the same row's estimate, actual and
        // surprise percent.
        Assert.Equal(CalendarHelpers.FormatEarningsDetail(row.EpsEstimate, row.EpsActual, row.EpsSurprisePercent), row.Detail);
    }

    [Fact]
    public void Yahoo_table_without_usable_rows_throws()
    {
        // A table row the parser cannot read throws, while a page with the no-results text yields
        // an empty Rows, so broken and empty pages are told apart.
        Assert.Throws<YahooServiceException>(() => YahooEarningsParser.Parse("<table><tr data-testid=\"data-table-v2-row\"><td>?</td></tr></table>", Today));
        Assert.Empty(YahooEarningsParser.Parse("<p>We couldn't find any results.</p>", Today).Rows);
    }

    [Fact]
    public void ForexFactory_blocked_page_is_reported_as_blocked()
    {
        Assert.True(Assert.Throws<ForexFactoryServiceException>(() => ForexFactoryApiClient.Parse("<html>Just a moment...</html>")).IsBlocked);
    }

    [Fact]
    public async Task X_session_profile_and_timeline_pages()
    {
        var x = new XApiClient(XApiClient.CreateHttpClient(), TimeProvider.System);
        const string authToken = "0123456789abcdef0123456789abcdef01234567";
        var session = new XSessionDto { AuthToken = authToken, Ct0 = await x.GetCsrfTokenAsync(authToken) };
        Assert.Equal("chart_wizard", (await x.GetUserAsync(session, "chart_wizard")).ScreenName);

        // Timeline pages are requested with a null session. The second page uses the first page's
        // BottomCursor, and its newest tweet must be older than the first page's oldest.
        var first = await x.GetUserTweetsAsync(null, "chart_wizard", null);
        var next = await x.GetUserTweetsAsync(null, "chart_wizard", first.BottomCursor);
        Assert.True(next.Tweets.Max(t => t.CreatedAt) < first.Tweets.Min(t => t.CreatedAt));
        // A session built from the same token values must make GetUserAsync throw
        // XServiceException for the user suspended_one.
        await Assert.ThrowsAsync<XServiceException>(() => x.GetUserAsync(new XSessionDto { AuthToken = authToken, Ct0 = session.Ct0 }, "suspended_one"));
    }
}
