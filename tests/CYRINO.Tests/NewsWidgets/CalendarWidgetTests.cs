/*
 * Tests the calendar widget and the economic history window on the NewsDesk UI thread. The
 * calendar tests use real Nasdaq and ForexFactory clients against WebServicesFixture, switch event
 * kinds on and off, and compare the list, the earnings board and History availability. The history
 * tests feed a fake history manager with fixed progress steps. They build rows from the window's
 * own item template, or search its visual tree, to check columns, style classes, tooltips,
 * averages and ticker entry. Most checks wait with NewsDesk.Until because loading is asynchronous.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.VisualTree;
using CYRINO.App.Controls;
using CYRINO.App.Stores;
using CYRINO.App.Widgets.Chart;
using CYRINO.App.Widgets.Calendar;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.ICalendarSources;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Domain.CalendarSources;
using CYRINO.Domain.EarningsResultSources;
using CYRINO.Domain.Managers;
using CYRINO.ForexFactory;
using CYRINO.Nasdaq;
using CYRINO.Tests.Domain;
using CYRINO.Tests.WebClients;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.NewsWidgets;

/// <summary>
/// Runs in the news widgets collection, which supplies WebServicesFixture.
/// </summary>
[Collection(nameof(NewsWidgetsCollection))]
public class CalendarWidgetTests(WebServicesFixture services)
{
    [Fact]
    public Task The_week_lists_economic_releases_by_day_and_earnings_alone_make_the_board() => NewsDesk.OnUiThread(async () =>
    {
        // Fails early when the fixture has no base URL.
        Assert.NotNull(services.BaseUrl);
        var desk = new NewsDesk();
        // One Nasdaq client serves both the calendar source and the earnings result source.
        var nasdaq = new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System);
        // Both sources cache through the desk's cache and use the system clock.
        ICalendarSource[] sources =
        [
            new NasdaqCalendarSource(nasdaq, desk.Cache, TimeProvider.System, NullLogger<NasdaqCalendarSource>.Instance),
            new ForexFactoryCalendarSource(new ForexFactoryApiClient(ForexFactoryApiClient.CreateHttpClient(), TimeProvider.System),
                desk.Cache, TimeProvider.System, NullLogger<ForexFactoryCalendarSource>.Instance),
        ];
        // Managers the test does not use are fakes; calendar, earnings results and release stats
        // are real, so rows come from the services.
        var vm = new CalendarViewModel(new CalendarManager(sources, desk.Settings, TimeProvider.System, NullLogger<CalendarManager>.Instance),
            new EarningsResultManager([new NasdaqEarningsResultSource(nasdaq, TimeProvider.System)], desk.Messages, desk.Settings,
                NullLogger<EarningsResultManager>.Instance),
            Fake<IEconomicHistoryManager>.Create().Object, Fake<ICalendarStatsManager>.Create().Object,
            new ReleaseStatsManager(desk.Cache, TimeProvider.System), Fake<IEarningsHistoryManager>.Create().Object,
            Fake<IChartManager>.Create().Object, Fake<IContractManager>.Create().Object, desk.Connection,
            new ChartEconomicEventStore(desk.Settings), desk.DisplayTime, new SettingsNavigator(), TimeProvider.System,
            NullLogger<CalendarViewModel>.Instance);

        // With earnings and other events hidden, only economic rows may remain, grouped under day
        // headers, and the board stays hidden.
        vm.ShowEarnings = false;
        vm.ShowOther = false;
        await NewsDesk.Until(() => !vm.IsLoading && vm.Rows.OfType<CalendarEventRowViewModel>().Any());
        Assert.All(vm.Rows.OfType<CalendarEventRowViewModel>(), x => Assert.Equal(CalendarEventKind.Economic, x.Event.Kind));
        Assert.IsType<CalendarDayHeaderViewModel>(vm.Rows[0]);
        Assert.False(vm.IsBoardVisible);

        // Earnings on and economic off leaves earnings alone, the only case in which the board
        // shows.
        vm.ShowEarnings = true;
        vm.ShowEconomic = false;
        await NewsDesk.Until(() => !vm.IsLoading && vm.IsBoardVisible);
        // Every earnings date of the range sits on its day of the board, under its session.
        var days = vm.BoardWeeks.SelectMany(x => x.Days).Where(x => x.IsInRange).ToList();
        Assert.NotEmpty(days);
        // Each in-range board day must count exactly the earnings rows in the list with that date,
        // so the board and the list agree.
        Assert.All(days, d => Assert.Equal(vm.Rows.OfType<CalendarEventRowViewModel>().Count(r => r.Event.Date == d.Date), d.Count));
        vm.Dispose();
    });

    [Fact]
    public Task With_Yahoo_past_earnings_off_the_earnings_cards_offer_no_History_and_on_again_they_do() => NewsDesk.OnUiThread(async () =>
    {
        Assert.NotNull(services.BaseUrl);
        var desk = new NewsDesk();
        // A month into the quarter, when the stand-in's companies report the last one.
        var clock = new FixedTime(new DateTimeOffset(DateTime.UtcNow.Year, (DateTime.UtcNow.Month - 1) / 3 * 3 + 1, 30, 15, 0, 0, TimeSpan.Zero));
        var nasdaq = new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System);
        // Only the Nasdaq source is used, and it reads the fixed clock.
        var calendar = new CalendarManager([new NasdaqCalendarSource(nasdaq, desk.Cache, clock, NullLogger<NasdaqCalendarSource>.Instance)],
            desk.Settings, clock, NullLogger<CalendarManager>.Instance);
        // Yahoo history is off before the view model exists, so the first load has no earnings
        // history.
        calendar.SetEarningsDataSourceEnabled(EarningsDataSource.YahooHistory, false);
        // The earnings result manager gets no sources; economic and other events are hidden,
        // leaving only earnings on the board.
        var vm = new CalendarViewModel(calendar, new EarningsResultManager([], desk.Messages, desk.Settings, NullLogger<EarningsResultManager>.Instance),
            Fake<IEconomicHistoryManager>.Create().Object, Fake<ICalendarStatsManager>.Create().Object,
            new ReleaseStatsManager(desk.Cache, clock), Fake<IEarningsHistoryManager>.Create().Object,
            Fake<IChartManager>.Create().Object, Fake<IContractManager>.Create().Object, desk.Connection,
            new ChartEconomicEventStore(desk.Settings), desk.DisplayTime, new SettingsNavigator(), clock,
            NullLogger<CalendarViewModel>.Instance) { ShowEconomic = false, ShowOther = false };
        // The board's cards are the earnings rows of the list.
        List<CalendarEventRowViewModel> Cards() => [.. vm.BoardWeeks.SelectMany(x => x.Days).SelectMany(x => x.Sessions).SelectMany(x => x.Rows)];

        await NewsDesk.Until(() => !vm.IsLoading && Cards().Count > 0);
        // While Yahoo history is off, no card may offer History.
        Assert.All(Cards(), x => Assert.False(x.HasEarningsHistory));

        // Switching it back on should reload; the check needs a non-empty card list so an empty
        // reload cannot pass.
        calendar.SetEarningsDataSourceEnabled(EarningsDataSource.YahooHistory, true);
        await NewsDesk.Until(() => Cards() is { Count: > 0 } cards && cards.All(x => x.HasEarningsHistory));
        vm.Dispose();
    });

    [Fact]
    public Task An_economic_history_row_shows_the_consensus_and_the_price_moves_in_caption_order() => NewsDesk.OnUiThread(() =>
    {
        // The release has a consensus; its stats give a positive prior-day move and a negative day
        // move.
        var row = new EconomicHistoryRowViewModel(new EconomicReleaseDto
        {
            Date = new DateOnly(2026, 3, 11), TimeText = "08:30", Country = "United States", Name = "CPI", Actual = "3.1%", Consensus = "3.0%", Previous = "2.9%",
            FetchedAt = new DateTimeOffset(2026, 3, 9, 12, 0, 0, TimeSpan.Zero),
        }, TimeZoneInfo.Utc)
        {
            Stats = new CalendarEventStatsDto { PriorDayChangePercent = 0.5, DayChangePercent = -0.4, Change15Percent = 0.2, Range15Percent = 0.3, Change30Percent = -0.1, Range30Percent = 0.6, IsFinal = true },
        };
        // The row comes from the window's own ListBox item template, so the check covers the real
        // columns and not a copy.
        var cells = (Grid)new EconomicHistoryWindow().FindControl<ListBox>("RowList")!.ItemTemplate!.Build(row)!;
        // The template's bindings have data only once the context is set.
        cells.DataContext = row;

        // Column 3 must show the consensus.
        Assert.Contains(cells.Children.OfType<TextBlock>(), x => Grid.GetColumn(x) == 3 && x.Text == "3.0%");
        // Fetched just after a US clock change: the time cell says why it may be an hour off.
        Assert.Equal(row.TimeToolTip, ToolTip.GetTip(cells.Children.OfType<TextBlock>().Single(x => Grid.GetColumn(x) == 1)));
        // Column 5 holds the price moves; their order must be prior day, day, 15m change, 15m
        // range, 30m change and 30m range.
        var moves = cells.Children.OfType<StackPanel>().Single(x => Grid.GetColumn(x) == 5).Children.OfType<TextBlock>().ToList();
        Assert.Equal([row.PriorDayText, row.DayText, row.Change15Text, row.Range15Text, row.Change30Text, row.Range30Text], moves.Select(x => x.Text));
        Assert.All(moves, x => Assert.NotEmpty(x.Text!));
        // Sign classes follow the values: 0.5 is positive and −0.4 negative.
        Assert.True(moves[0].Classes.Contains("positive") && moves[1].Classes.Contains("negative"));
        return Task.CompletedTask;
    });

    /// <summary>
    /// Two releases of the same event a week apart, newest first, shared by the history window
    /// tests.
    /// </summary>
    private static readonly EconomicReleaseDto[] Claims =
    [
        new() { Date = new DateOnly(2026, 12, 10), TimeText = "08:30", Country = "United States", Name = "Initial Jobless Claims", Actual = "204K" },
        new() { Date = new DateOnly(2026, 12, 3), TimeText = "08:30", Country = "United States", Name = "Initial Jobless Claims", Actual = "215K" },
    ];

    /// <summary>Opens the history window of Initial Jobless Claims as the calendar does, on a history that streams these steps.</summary>
    private static EconomicHistoryWindow OpenClaimsHistory(NewsDesk desk, IReleaseStatsManager stats, params EconomicHistoryProgressDto[] steps)
    {
        // GetHistoryAsync streams the given steps whatever its arguments.
        var history = Fake<IEconomicHistoryManager>.Create();
        history.Fake.Answers[nameof(IEconomicHistoryManager.GetHistoryAsync)] = _ => steps.ToAsyncEnumerable();
        // The chart view model gets fake chart and contract managers and the desk's connection and
        // display time.
        var chart = new EconomicReleaseChartViewModel(Fake<IChartManager>.Create().Object, Fake<IContractManager>.Create().Object,
            desk.Connection, desk.DisplayTime, TimeProvider.System, NullLogger.Instance);
        // Opens with no owner; the event's TypeName holds the country and Company the event name,
        // which the header shows.
        return EconomicHistoryWindow.Open(new EconomicHistoryViewModel(history.Object, Fake<ICalendarStatsManager>.Create().Object, stats,
            new CalendarEventDto { Kind = CalendarEventKind.Economic, TypeName = "United States", Company = "Initial Jobless Claims" },
            chart, TimeProvider.System, NullLogger.Instance), null);
    }

    /// <summary>
    /// Only effectively visible text blocks count, so hidden text cannot satisfy a check.
    /// </summary>
    private static List<TextBlock> Texts(Visual root) => [.. root.GetVisualDescendants().OfType<TextBlock>().Where(x => x.IsEffectivelyVisible)];

    [Fact]
    public Task The_economic_history_window_heads_with_the_event_and_says_a_failed_empty_history() => NewsDesk.OnUiThread(async () =>
    {
        var desk = new NewsDesk();
        // One complete step with an error and no releases gives a failed, empty history.
        var window = OpenClaimsHistory(desk, new ReleaseStatsManager(desk.Cache, TimeProvider.System),
            new EconomicHistoryProgressDto { IsComplete = true, Error = "Nasdaq did not answer" });
        var vm = (EconomicHistoryViewModel)window.DataContext!;
        await NewsDesk.Until(() => vm.IsFailed);

        var flag = window.GetVisualDescendants().OfType<CountryFlag>().Single();
        Assert.True(flag.IsEffectivelyVisible);
        // The country "United States" must map to flag code US.
        Assert.Equal("US", flag.Code);
        var texts = Texts(window);
        Assert.Contains(texts, x => x.Text == "Initial Jobless Claims");
        Assert.Contains(texts, x => x.Text == "United States");
        // The status must carry the negative class and not the secondary one, so the failure
        // stands out.
        Assert.Contains(texts, x => x.Text == vm.StatusText && x.Classes.Contains("negative") && !x.Classes.Contains("secondary"));
        Assert.Contains(texts, x => x.Text == vm.EmptyText);
        window.Close();
    });

    [Fact]
    public Task The_economic_history_averages_line_shows_each_average_with_its_sign_and_tips() => NewsDesk.OnUiThread(async () =>
    {
        var desk = new NewsDesk();
        var stats = new ReleaseStatsManager(desk.Cache, TimeProvider.System);
        var window = OpenClaimsHistory(desk, stats, new EconomicHistoryProgressDto { Releases = Claims, IsComplete = true });
        var vm = (EconomicHistoryViewModel)window.DataContext!;
        await NewsDesk.Until(() => vm.RowCount == 2);
        // Stats are saved after the rows load; the averages must appear once the view model picks
        // them up. Claims[0] moves up (0.5, 0.3) and Claims[1] down (−0.4, −0.2).
        stats.Save("SPY", new("United States", "Initial Jobless Claims"), Claims[0], new CalendarEventStatsDto { PriorDayChangePercent = 0.5, DayChangePercent = 0.3, IsFinal = true });
        stats.Save("SPY", new("United States", "Initial Jobless Claims"), Claims[1], new CalendarEventStatsDto { PriorDayChangePercent = -0.4, DayChangePercent = -0.2, IsFinal = true });
        await NewsDesk.Until(() => vm.HasAverages);

        // Walks up from the "Avg up" label to its label grid, and from there to the line grid that
        // holds both average rows.
        var labels = (Grid)Texts(window).Single(x => x.Text == "Avg up").Parent!;
        var line = (Grid)labels.Parent!;
        Assert.True(line.IsEffectivelyVisible);
        Assert.Equal(vm.AverageToolTip, ToolTip.GetTip(labels));
        // Two releases have stats, so the count reads 2.
        Assert.Contains(Texts(labels), x => x.Text == "over 2 releases");
        // Grid row 0 holds the up averages and row 1 the down averages.
        var up = line.Children.OfType<StackPanel>().Single(x => Grid.GetRow(x) == 0).Children.Cast<TextBlock>().ToList();
        var down = line.Children.OfType<StackPanel>().Single(x => Grid.GetRow(x) == 1).Children.Cast<TextBlock>().ToList();
        // The first cell of each line is the prior day's average, arrowed with its side, its note as its tip.
        Assert.Equal([vm.AverageUp.PriorDay.Text, vm.AverageDown.PriorDay.Text], [up[0].Text, down[0].Text]);
        Assert.All([up[0], down[0]], x => Assert.NotEmpty(x.Text!));
        // Both up cells are positive (0.5 and 0.3); the first down cell is negative.
        Assert.True(up[0].Classes.Contains("positive") && up[1].Classes.Contains("positive") && down[0].Classes.Contains("negative"));
        Assert.Equal(vm.AverageUp.PriorDay.ToolTip, ToolTip.GetTip(up[0]));
        Assert.NotNull(ToolTip.GetTip(down[1]));
        window.Close();
    });

    [Fact]
    public Task Hovering_an_economic_history_row_shows_its_price_moves_or_its_note() => NewsDesk.OnUiThread(async () =>
    {
        var desk = new NewsDesk();
        var stats = new ReleaseStatsManager(desk.Cache, TimeProvider.System);
        var window = OpenClaimsHistory(desk, stats, new EconomicHistoryProgressDto { Releases = Claims, IsComplete = true });
        var vm = (EconomicHistoryViewModel)window.DataContext!;
        await NewsDesk.Until(() => vm.RowCount == 2);
        // The same moment is used for the stats and for the single bar of the path.
        var moment = new DateTimeOffset(2026, 12, 10, 13, 30, 0, TimeSpan.Zero);
        stats.Save("SPY", new("United States", "Initial Jobless Claims"), Claims[0], new CalendarEventStatsDto
        {
            Symbol = "SPY", Moment = moment, ReferencePrice = 600, Change15Percent = 0.2, IsFinal = true,
            Path = [new() { Time = moment, Open = 600, High = 601, Low = 599, Close = 600.5 }],
        });
        // Only the first row gets a path; the second has no stats at all.
        await NewsDesk.Until(() => vm.Rows[0].HasPath);

        // Offline, the other row's tip carries the note on why it has no price moves.
        foreach (var row in vm.Rows)
        {
            // Built by the window's row template; a tip once open takes the row as its data context.
            var tip = (StackPanel)ToolTip.GetTip((Grid)window.FindControl<ListBox>("RowList")!.ItemTemplate!.Build(row)!)!;
            tip.DataContext = row;
            var chart = tip.Children.OfType<PriceMoveSparkline>().Single();
            // The sparkline shows only when the row has a path, and it takes its bars, moment and
            // reference price from the row.
            Assert.Equal((row.HasPath, row.Path, row.Moment, row.ReferencePrice), (chart.IsVisible, chart.Bars, chart.Moment, chart.ReferencePrice));
            // Hidden text blocks count as empty, so the order is title, moment text, then the note
            // or nothing.
            Assert.Equal([row.StatsTitle, row.MomentText, row.StatsNote ?? ""], tip.Children.OfType<TextBlock>().Select(x => x.IsVisible ? x.Text : ""));
        }
        // The first row's title names its symbol; the second row has no stats and no connection,
        // so it gets the not-connected note.
        Assert.Equal(("Price moves · SPY", EconomicHistoryViewModel.StatsNotConnectedText), (vm.Rows[0].StatsTitle, vm.Rows[1].StatsNote));
        Assert.StartsWith("15m / 30m from ", vm.Rows[0].MomentText);
        window.Close();
    });

    [Fact]
    public Task Typing_a_ticker_and_pressing_Enter_moves_the_economic_history_chart_to_it() => NewsDesk.OnUiThread(async () =>
    {
        var desk = new NewsDesk();
        var window = OpenClaimsHistory(desk, new ReleaseStatsManager(desk.Cache, TimeProvider.System),
            new EconomicHistoryProgressDto { Releases = Claims, IsComplete = true });
        var chart = ((EconomicHistoryViewModel)window.DataContext!).Chart;
        // A caption means the chart has loaded its starting ticker, SPY.
        await NewsDesk.Until(() => chart.Caption.Length > 0);

        var box = window.GetVisualDescendants().OfType<TextBox>().Single(x => x.Text == "SPY");
        // Typing alone leaves the chart on SPY; only Enter applies the new ticker.
        box.Text = "nvda";
        Assert.Equal("SPY", chart.Ticker);
        // The box needs focus for the Enter keypress to reach it.
        box.Focus();
        window.KeyPressQwerty(PhysicalKey.Enter, RawInputModifiers.None);

        // Enter upper-cases the ticker, applies it to the chart and writes it back into the box.
        Assert.Equal(("NVDA", "NVDA"), (chart.Ticker, box.Text));
        // The caption beside it follows, and the chart reads its times in the display zone.
        Assert.Contains(Texts(window), x => x.Text == chart.Caption && x.Text.StartsWith("NVDA"));
        Assert.Equal(desk.DisplayTime.Zone, window.GetVisualDescendants().OfType<CandlestickChart>().Single().TimeZone);
        window.Close();
    });
}
