using Avalonia.Controls;
using CYRINO.App.Stores;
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

[Collection(nameof(NewsWidgetsCollection))]
public class CalendarWidgetTests(WebServicesFixture services)
{
    [Fact]
    public Task The_week_lists_economic_releases_by_day_and_earnings_alone_make_the_board() => NewsDesk.OnUiThread(async () =>
    {
        Assert.NotNull(services.BaseUrl);
        var desk = new NewsDesk();
        var nasdaq = new NasdaqApiClient(NasdaqApiClient.CreateHttpClient(), TimeProvider.System);
        ICalendarSource[] sources =
        [
            new NasdaqCalendarSource(nasdaq, desk.Cache, TimeProvider.System, NullLogger<NasdaqCalendarSource>.Instance),
            new ForexFactoryCalendarSource(new ForexFactoryApiClient(ForexFactoryApiClient.CreateHttpClient(), TimeProvider.System),
                desk.Cache, TimeProvider.System, NullLogger<ForexFactoryCalendarSource>.Instance),
        ];
        var vm = new CalendarViewModel(new CalendarManager(sources, desk.Settings, TimeProvider.System, NullLogger<CalendarManager>.Instance),
            new EarningsResultManager([new NasdaqEarningsResultSource(nasdaq, TimeProvider.System)], desk.Messages, desk.Settings,
                NullLogger<EarningsResultManager>.Instance),
            Fake<IEconomicHistoryManager>.Create().Object, Fake<ICalendarStatsManager>.Create().Object,
            new ReleaseStatsManager(desk.Cache, TimeProvider.System), Fake<IEarningsHistoryManager>.Create().Object,
            Fake<IChartManager>.Create().Object, Fake<IContractManager>.Create().Object, desk.Connection,
            new ChartEconomicEventStore(desk.Settings), desk.DisplayTime, new SettingsNavigator(), TimeProvider.System,
            NullLogger<CalendarViewModel>.Instance);

        vm.ShowEarnings = false;
        vm.ShowOther = false;
        await NewsDesk.Until(() => !vm.IsLoading && vm.Rows.OfType<CalendarEventRowViewModel>().Any());
        Assert.All(vm.Rows.OfType<CalendarEventRowViewModel>(), x => Assert.Equal(CalendarEventKind.Economic, x.Event.Kind));
        Assert.IsType<CalendarDayHeaderViewModel>(vm.Rows[0]);
        Assert.False(vm.IsBoardVisible);

        vm.ShowEarnings = true;
        vm.ShowEconomic = false;
        await NewsDesk.Until(() => !vm.IsLoading && vm.IsBoardVisible);
        // Every earnings date of the range sits on its day of the board, under its session.
        var days = vm.BoardWeeks.SelectMany(x => x.Days).Where(x => x.IsInRange).ToList();
        Assert.NotEmpty(days);
        Assert.All(days, d => Assert.Equal(vm.Rows.OfType<CalendarEventRowViewModel>().Count(r => r.Event.Date == d.Date), d.Count));
        vm.Dispose();
    });

    [Fact]
    public Task An_economic_history_row_shows_the_consensus_and_the_price_moves_in_caption_order() => NewsDesk.OnUiThread(() =>
    {
        var row = new EconomicHistoryRowViewModel(new EconomicReleaseDto
        {
            Date = new DateOnly(2026, 3, 11), TimeText = "08:30", Country = "United States", Name = "CPI", Actual = "3.1%", Consensus = "3.0%", Previous = "2.9%",
        }, TimeZoneInfo.Utc)
        {
            Stats = new CalendarEventStatsDto { PriorDayChangePercent = 0.5, DayChangePercent = -0.4, Change15Percent = 0.2, Range15Percent = 0.3, Change30Percent = -0.1, Range30Percent = 0.6, IsFinal = true },
        };
        var cells = (Grid)new EconomicHistoryWindow().FindControl<ListBox>("RowList")!.ItemTemplate!.Build(row)!;
        cells.DataContext = row;

        Assert.Contains(cells.Children.OfType<TextBlock>(), x => Grid.GetColumn(x) == 3 && x.Text == "3.0%");
        var moves = cells.Children.OfType<StackPanel>().Single(x => Grid.GetColumn(x) == 5).Children.OfType<TextBlock>().ToList();
        Assert.Equal([row.PriorDayText, row.DayText, row.Change15Text, row.Range15Text, row.Change30Text, row.Range30Text], moves.Select(x => x.Text));
        Assert.All(moves, x => Assert.NotEmpty(x.Text!));
        Assert.True(moves[0].Classes.Contains("positive") && moves[1].Classes.Contains("negative"));
        return Task.CompletedTask;
    });
}
