/*
 * Runs the chart view model against broker fixtures inside an Avalonia headless session, with
 * XDG_CONFIG_HOME pointed at a fresh temp folder for each test instance and put back afterwards.
 * Each test starts a host, usually opens a ticker and waits for bars through a polling helper,
 * works one feature, then disposes the chart before the host. The last test adds a logger provider
 * that counts failed quick-trade detail lookups, to check that the chart does not retry them right
 * away.
 */
using Avalonia.Controls;
using Avalonia.Headless;
using CYRINO.App.Widgets.Chart;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Repository.Repositories;
using CYRINO.Tests.Ctrader;
using CYRINO.Tests.IbkrNet;
using CYRINO.Tests.Repository;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Chart;

/// <summary>The chart widget's view model built with the real managers against the IB stand-in,
/// its files in a temp app-data folder; one on the cTrader stand-in.</summary>
[Collection(nameof(AppDataCollection))]
public sealed class ChartViewModelTests : IClassFixture<IbGatewayFixture>, IClassFixture<CtraderStubFixture>, IDisposable
{
    private readonly IbGatewayFixture _gateway;
    private readonly CtraderStubFixture _ctrader;
    /// <summary>
    /// Each test instance gets its own temp folder, and Dispose deletes it with everything inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("cyrino-chart-").FullName;
    /// <summary>
    /// The old value is kept so Dispose can restore it. A null here means the variable was unset,
    /// and setting null removes it again.
    /// </summary>
    private readonly string? _previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

    public ChartViewModelTests(IbGatewayFixture gateway, CtraderStubFixture ctrader)
    {
        _gateway = gateway;
        _ctrader = ctrader;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _dir);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previous);
        Directory.Delete(_dir, true);
    }

    /// <summary>
    /// The body runs on the headless session's dispatcher, so view model code that posts to
    /// Dispatcher.UIThread runs there too. Dispatch needs a result, which is the only reason for
    /// returning true.
    /// </summary>
    private static Task RunAsync(Func<Task> test) =>
        HeadlessUnitTestSession.GetOrStartForAssembly(typeof(ChartViewModelTests).Assembly).Dispatch(async () =>
        {
            await test();
            return true;
        }, CancellationToken.None);

    /// <summary>
    /// The helper polls up to 300 times, 50 ms apart, which is about 15 seconds. It then checks the
    /// condition once more, so a timeout fails the test rather than passing silently.
    /// </summary>
    private static async Task UntilAsync(Func<bool> condition)
    {
        for (var i = 0; i < 300 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>
    /// Each test passes its own client id, so the gateway connections do not clash.
    /// </summary>
    private async Task<(ChartHost Host, ChartViewModel Chart)> OpenAsync(int clientId)
    {
        var host = await ChartHost.StartAsync(_gateway.Port, clientId);
        var chart = host.Get<ChartViewModel>();
        await chart.OpenTickerAsync("AAPL");
        await UntilAsync(() => chart.Bars?.Count > 0);
        return (host, chart);
    }

    [Fact]
    public Task A_timeframe_change_reloads_the_bars_in_the_new_timeframe() => RunAsync(async () =>
    {
        var (host, chart) = await OpenAsync(41);
        var view = new ChartView { DataContext = chart };
        new Window { Content = view, Width = 900, Height = 500 }.Show();
        chart.SetTimeframe(ChartTimeframe.OneDay);
        // The daily timeframe is detected by a gap of at least one day between the first two bars,
        // since the chart may still hold the old bars for a moment.
        await UntilAsync(() => chart.Bars is [var a, var b, ..] && b.Time - a.Time >= TimeSpan.FromDays(1));

        chart.SetTimeframe(ChartTimeframe.OneHour);

        await UntilAsync(() => chart.Bars is [var a, var b, ..] && b.Time - a.Time == TimeSpan.FromHours(1));
        Assert.True(chart.IsIntraday);
        // The control named "Chart" must hold the very same ShownBars instance, not a copy.
        Assert.Same(chart.ShownBars, view.FindControl<CandlestickChart>("Chart")!.Bars);
        chart.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task A_drawing_and_an_indicator_survive_a_restart() => RunAsync(async () =>
    {
        var (host, chart) = await OpenAsync(42);
        var bars = chart.Bars!;
        // The trend line runs from the first bar's low to the last bar's high, so both points sit
        // on real bars.
        var drawing = chart.AddDrawing(ChartDrawingKind.TrendLine,
            [new ChartDrawingPointDto { Time = bars[0].Time, Price = bars[0].Low }, new ChartDrawingPointDto { Time = bars[^1].Time, Price = bars[^1].High }]);
        chart.AddIndicator("builtin:ema");
        var placement = new WidgetPlacementDto();
        chart.SaveState(placement);
        chart.Dispose();
        await host.DisposeAsync();

        Assert.NotNull(drawing);
        // A new repository reads the drawings again, which shows the drawing was stored before the
        // restart and not only held in memory.
        Assert.Contains(new ChartDrawingRepository(NullLogger<ChartDrawingRepository>.Instance).Get().Drawings, x => x.Id == drawing.Id);
        (host, chart) = await OpenAsync(43);
        chart.LoadState(placement);
        await UntilAsync(() => chart.Drawings.Any(x => x.Id == drawing.Id));
        Assert.Contains(chart.ChartIndicators, x => x.Label.Contains("EMA", StringComparison.OrdinalIgnoreCase));
        await UntilAsync(() => chart.IndicatorResults.Count == 2);
        chart.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task Exported_templates_import_back_under_a_free_name() => RunAsync(async () =>
    {
        var (host, chart) = await OpenAsync(46);
        chart.NewTemplateName = "Scalp";
        chart.SaveTemplate();

        // Importing the exported templates back means the names collide. The test expects the
        // import to keep both, under a second name that starts with "Scalp" but is not "Scalp".
        chart.ImportTemplates(chart.ExportTemplates(null));

        Assert.False(chart.IsTemplateMessageError, chart.TemplateMessage);
        Assert.Equal(2, chart.Templates.Count);
        Assert.Contains(chart.Templates, x => x.Name != "Scalp" && x.Name.StartsWith("Scalp"));
        chart.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task The_alert_tool_places_an_alert_at_the_clicked_price() => RunAsync(async () =>
    {
        var (host, chart) = await OpenAsync(44);
        chart.ToggleAlertTool();
        Assert.True(chart.IsPlacingAlert);

        // Placing the alert also ends the placing mode, which the next assert checks.
        chart.PlaceAlert(201.25);

        Assert.False(chart.IsPlacingAlert);
        await UntilAsync(() => chart.Alerts.Any(x => x.Price == 201.25));
        Assert.Contains(host.Get<IPriceAlertManager>().GetAlerts(), x => x.Price == 201.25 && x.Contract.Symbol == "AAPL");
        chart.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task A_dragged_order_line_modifies_the_order_once_confirmed() => RunAsync(async () =>
    {
        var (host, chart) = await OpenAsync(45);
        var contract = (await host.Get<IContractManager>().ResolveTickerAsync("AAPL"))!;
        var placed = await host.Get<IOrderManager>().PlaceOrderAsync(new PlaceOrderRequest
        {
            Contract = contract, Account = host.Get<IBrokerClient>().Accounts[0], Action = OrderAction.Buy,
            OrderType = OrderType.Limit, Quantity = 1, LimitPrice = 1m, TimeInForce = TimeInForce.Day,
        });
        // Reading its first status is what tells the order manager's listeners (the open-orders store).
        await foreach (var _ in placed.Statuses)
            break;
        await UntilAsync(() => chart.OrderLines.Any(x => x.Price == 1));
        var line = chart.OrderLines.First(x => x.Price == 1);

        // The move is not sent at once. It waits for confirmation, and the result is checked both
        // on the chart line and in the broker's open orders.
        chart.RequestOrderMove(line.Id, 2);
        Assert.True(chart.IsConfirmingOrderMove);
        await chart.ConfirmOrderMoveCommand.ExecuteAsync(null);

        Assert.Null(chart.ErrorMessage);
        await UntilAsync(() => chart.OrderLines.Any(x => x.Id == line.Id && x.Price == 2));
        Assert.Contains(await host.Get<IBrokerClient>().GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId && x.LimitPrice == 2);
        chart.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task A_new_chart_shows_the_toolbar_a_layout_without_saved_values_gives() => RunAsync(async () =>
    {
        var host = await ChartHost.StartAsync(_gateway.Port, 47);
        // One view model stays at its defaults, and the other loads an empty placement. The tuple
        // assert requires missing saved values to give the same toolbar as a new chart.
        var (fresh, loaded) = (host.Get<ChartViewModel>(), host.Get<ChartViewModel>());
        loaded.LoadState(new WidgetPlacementDto());

        Assert.Equal((loaded.ShowToolbox, loaded.ShowEconomicEvents, loaded.ShowPreviousClose), (fresh.ShowToolbox, fresh.ShowEconomicEvents, fresh.ShowPreviousClose));
        fresh.Dispose();
        loaded.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task A_chart_on_a_broker_without_5_second_bars_keeps_listening() => RunAsync(async () =>
    {
        var host = await ChartHost.StartAsync(0, 0, _ctrader.CreateClient());
        var chart = host.Get<ChartViewModel>();
        await chart.OpenTickerAsync("EURUSD");
        await UntilAsync(() => chart.Bars?.Count > 0);
        // The wait gives the real-time bar path time to fail and update the status text before it
        // is checked.
        await Task.Delay(2000);

        Assert.DoesNotContain("real-time updates unavailable", chart.StatusText);
        chart.Dispose();
        await host.DisposeAsync();
    });

    [Fact]
    public Task Quick_trade_asks_once_for_details_the_broker_cannot_give() => RunAsync(async () =>
    {
        var host = await ChartHost.StartAsync(_gateway.Port, 48);
        var lookups = new DetailsLookupLog();
        host.Get<ILoggerFactory>().AddProvider(lookups);
        var chart = host.Get<ChartViewModel>();

        // The placement turns quick trade on for a contract the broker has no details for, so
        // LoadQuickDetailsAsync fails. Because that failure only refreshes the lane and does not
        // run UpdateQuickTrade again, the extra 1.5 seconds should add no second lookup.
        chart.LoadState(new WidgetPlacementDto
        {
            ChartQuickTrade = true,
            ChartContract = new ContractDto { ConId = 1, Symbol = "ZZZZ", SecurityType = "STK", Exchange = "SMART", Currency = "USD" },
        });

        await UntilAsync(() => lookups.Failures > 0);
        await Task.Delay(1500);
        Assert.Equal(1, lookups.Failures);
        chart.Dispose();
        await host.DisposeAsync();
    });

    /// <summary>Counts the chart's failed quick-trade details lookups, which it logs.</summary>
    private sealed class DetailsLookupLog : ILoggerProvider, ILogger
    {
        /// <summary>
        /// Log calls can come from any thread, so the count is raised with Interlocked.
        /// </summary>
        public int Failures;

        /// <summary>
        /// The same instance serves every category, so failures logged under any category are
        /// counted.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;

        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => true;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception, Func<TState, Exception?, string> formatter)
        {
            // Only messages that start with the loader's method name and a colon are counted. This
            // relies on the chart's caught-exception logging putting that prefix first.
            if (formatter(state, exception).StartsWith("LoadQuickDetailsAsync:"))
                Interlocked.Increment(ref Failures);
        }

        public void Dispose()
        {
        }
    }
}
