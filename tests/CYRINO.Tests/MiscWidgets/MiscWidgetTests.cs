/*
 * Drives each miscellaneous widget through a MiscWidgetHost, most of them on the headless UI
 * thread against the gateway and web service fixtures. It covers heatmap tiles and linking,
 * account performance with its Flex banner, day trade round trips and the P&L curve, the gamma
 * exposure chain and chart layout, fear and greed from CNN or from IB bars, browser profiles, and
 * notes kept across hosts. Most tests connect and then poll with Until, because the data arrives
 * through timers and posts.
 */
using Avalonia;
using Avalonia.Media.Imaging;
using CYRINO.App.Services;
using CYRINO.App.Stores;
using CYRINO.App.Widgets.AccountPerformance;
using CYRINO.App.Widgets.Browser;
using CYRINO.App.Widgets.DayTradePerformance;
using CYRINO.App.Widgets.FearGreed;
using CYRINO.App.Widgets.GammaExposure;
using CYRINO.App.Widgets.Heatmap;
using CYRINO.App.Widgets.Notes;
using CYRINO.Contracts.Dtos.GammaExposure;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Tests.IbkrNet;
using static CYRINO.Tests.MiscWidgets.MiscWidgetHost;

namespace CYRINO.Tests.MiscWidgets;

/// <summary>
/// The collection shares the gateway fixture and runs these tests one at a time, because each host
/// rewrites XDG_CONFIG_HOME and the static container.
/// </summary>
[Collection("MiscWidgets")]
public class MiscWidgetTests(IbGatewayFixture gateway)
{
    [Fact]
    public Task Heatmap_lists_the_index_members_the_broker_knows_with_live_quotes() => OnUiAsync(async () =>
    {
        using var host = new MiscWidgetHost();
        var heatmap = host.Get<HeatmapViewModel>();
        await host.ConnectAsync(gateway);

        // The 60-second limit leaves time for quotes and market caps to arrive; SPY, which the
        // gateway knows, must not become a tile.
        await Until(() => heatmap.Tiles.Any(x => x.Symbol == "AAPL" && x.Last > 0 && x.MarketCap > 0), 60);
        Assert.DoesNotContain(heatmap.Tiles, x => x.Symbol == "SPY");
        heatmap.SelectTileCommand.Execute(heatmap.Tiles.First(x => x.Symbol == "AAPL"));
        // Selecting a tile must publish its symbol to the heatmap's link group.
        Assert.Equal("AAPL", host.Get<LinkGroupStore>().Get(heatmap.Link.Group)?.Symbol);
    });

    [Fact]
    public Task Account_performance_shows_todays_figures_for_the_selected_account() => OnUiAsync(async () =>
    {
        // TradingDayClock makes today a trading day, so today's record exists on any run day; the
        // recorder starts before the connection so it sees it.
        using var host = new MiscWidgetHost(clock: new TradingDayClock());
        var performance = host.Get<AccountPerformanceViewModel>();
        host.StartRecorder();
        await host.ConnectAsync(gateway);

        await Until(() => performance.HasAccount && performance.RangeDays.Count > 0);
        Assert.Contains(performance.CalendarDays, x => x.IsToday);
        Assert.Equal(["Today", "This week", "This month", "Year to date"], performance.Stats.Select(x => x.Label));
        // IB's history comes from Flex: its banner shows, and no broker history read fails.
        Assert.Equal("History needs IB Flex — set it up once in Settings.", performance.FlexBanner);
        Assert.DoesNotContain(host.Get<IMessageLogManager>().GetAll(), x => x.Source == "Account");
    });

    [Fact]
    public Task Day_trade_performance_pairs_a_buy_and_a_sell_into_one_round_trip() => OnUiAsync(async () =>
    {
        using var host = new MiscWidgetHost();
        var day = host.Get<DayTradePerformanceViewModel>();
        await host.ConnectAsync(gateway);
        await Until(() => host.Get<AccountStore>().SelectedAccount is not null);
        var account = host.Get<AccountStore>().SelectedAccount!;
        var contract = await host.Get<IContractManager>().ResolveTickerAsync("MSFT");
        // A market buy and then a market sell of 3 shares should close into a single round trip.
        foreach (var action in new[] { OrderAction.Buy, OrderAction.Sell })
            await host.Get<IOrderManager>().PlaceOrderAsync(new PlaceOrderRequest
            {
                Account = account, Contract = contract, Action = action, OrderType = OrderType.Market, Quantity = 3, TimeInForce = TimeInForce.Day,
            });

        // Up to 40 refreshes 250 ms apart, about ten seconds, because the trade may not be there
        // on the first refresh.
        for (var i = 0; i < 40 && !day.Trades.Any(x => x.Symbol == "MSFT"); i++)
        {
            await Task.Delay(250);
            await day.RefreshAsync();
        }
        // Quantity is compared as its display text.
        Assert.Equal("3", day.Trades.First(x => x.Symbol == "MSFT").Quantity);
    });

    [Fact]
    public Task Day_trade_performance_draws_the_pnl_curve_of_a_session_that_connects_after_start() => OnUiAsync(async () =>
    {
        using var host = new MiscWidgetHost();
        var day = host.Get<DayTradePerformanceViewModel>();
        // The recorder starts before the connection, which is the case the test covers: a session
        // that connects after start.
        var recorder = new TradeJournalRecorder(host.Get<ITradeJournalManager>(), host.Get<IConnectionManager>());
        await recorder.StartAsync(CancellationToken.None);
        await host.ConnectAsync(gateway);

        // The curve must have points and the P&L text must differ from the "—" placeholder.
        await Until(() => day.Curve.Count > 0 && day.CurvePnl != "—");
        await recorder.StopAsync(CancellationToken.None);
    });

    [Fact]
    public Task Gamma_exposure_reads_the_chain_of_the_first_expiration() => OnUiAsync(async () =>
    {
        using var host = new MiscWidgetHost();
        var gex = host.Get<GammaExposureViewModel>();
        await host.ConnectAsync(gateway);
        // Waits for the view model to see the connection before it opens a ticker.
        await Until(() => gex.IsConnected);

        await gex.OpenTickerAsync("SPY");
        await Until(() => gex.Exposure is not null, 60);
        // With no expiration chosen, the first one in the list must be selected.
        Assert.Equal(gex.Expirations[0], gex.SelectedExpiration);
        Assert.NotEmpty(gex.Exposure!.Strikes);
        Assert.NotNull(gex.NetText);
    });

    [Fact]
    public Task Gamma_exposure_chart_renders_when_its_labels_are_wider_than_the_plot() => OnUiAsync(() =>
    {
        // 104 wide leaves a 32 pixel plot, narrower than the strike and the spot labels.
        var chart = new GammaExposureChart
        {
            Exposure = new GammaExposureDto
            {
                SpotPrice = 4512.5,
                Strikes = [new GammaExposureStrikeDto { Strike = 4512.5, CallExposure = 2, PutExposure = -1 }],
            },
        };
        // Measure, arrange and render at that width, so the test fails if layout or drawing throws
        // when the labels are wider than the plot.
        chart.Measure(new Size(104, 200));
        chart.Arrange(new Rect(0, 0, 104, 200));
        // Rendering into a bitmap runs the chart's drawing code without a window.
        using (var frame = new RenderTargetBitmap(new PixelSize(104, 200)))
            frame.Render(chart);
        return Task.CompletedTask;
    });

    [Fact]
    public Task Fear_and_greed_shows_cnns_reading_while_no_broker_is_connected() => OnUiAsync(async () =>
    {
        // No ConnectAsync here, so the widget must take its reading from CNN.
        using var host = new MiscWidgetHost();
        var fearGreed = host.Get<FearGreedViewModel>();

        await Until(() => fearGreed.Score is not null);
        Assert.True(fearGreed.IsCnn);
        Assert.Contains(fearGreed.Components, x => x.HasScore);
    });

    [Fact]
    public Task Fear_and_greed_on_ib_reads_its_components_from_daily_bars() => OnUiAsync(async () =>
    {
        using var host = new MiscWidgetHost();
        // Connected before the view model is created, so the score must come from IB and not from
        // CNN.
        await host.ConnectAsync(gateway);
        var fearGreed = host.Get<FearGreedViewModel>();

        await Until(() => fearGreed.Score is not null, 60);
        Assert.False(fearGreed.IsCnn);
    });

    /// <summary>
    /// Runs off the UI thread, unlike the other tests here.
    /// </summary>
    [Fact]
    public void Browser_opens_a_typed_address_in_its_own_profile()
    {
        using var host = new MiscWidgetHost();
        // Transient registration gives two distinct view models, each expected to get its own
        // profile.
        var first = host.Get<BrowserViewModel>();
        var second = host.Get<BrowserViewModel>();
        first.SetOnScreen(true);
        second.SetOnScreen(true);

        // An address without a scheme is expected to become an https URL with a trailing slash.
        first.Address = "example.com";
        first.GoCommand.Execute(null);
        second.Address = "news.example";
        second.GoCommand.Execute(null);

        Assert.Equal("https://example.com/", first.Url);
        Assert.True(first.IsActivated && second.IsActivated);
        Assert.NotEqual(first.Profile, second.Profile);
    }

    [Fact]
    public void A_note_written_in_one_notepad_is_saved_and_comes_back_in_the_next_session()
    {
        // The same placement object carries the saved state from the first host's notepad to the
        // next host.
        var placement = new WidgetPlacementDto();
        var data = Directory.CreateTempSubdirectory("notes").FullName;
        // Both hosts use the same data folder, so the note can only come back through what the
        // first session wrote there.
        using (var host = new MiscWidgetHost(data))
        {
            var notepad = host.Get<NotesViewModel>();
            notepad.Text = "Watch AAPL at the open";
            notepad.SaveState(placement);
        }

        using var next = new MiscWidgetHost(data);
        var restored = next.Get<NotesViewModel>();
        restored.LoadState(placement);
        Assert.Equal("Watch AAPL at the open", restored.Text);
    }
}
