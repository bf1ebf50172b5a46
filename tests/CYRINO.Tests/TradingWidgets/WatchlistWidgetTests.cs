using CYRINO.App.Widgets.Watchlist;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class WatchlistWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_symbol_added_by_ticker_streams_quotes_sorts_in_and_leaves_on_remove() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 71);
        using var vm = new WatchlistViewModel(new WatchlistManager(desk.Settings, desk.Contracts, NullLogger<WatchlistManager>.Instance),
            desk.Contracts, desk.MarketData, desk.Connection, desk.Messages, desk.SettingsManager,
            Fake<ISharesOutstandingManager>.Create().Object, desk.Charts, desk.Links, TimeProvider.System, NullLogger<WatchlistViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);

        await vm.AddTickerAsync("AAPL");
        var row = Assert.Single(vm.Rows, x => x.Symbol == "AAPL");
        await TradingDesk.Until(() => vm.Rows.All(x => x.LastValue > 0));

        vm.SortBy(WatchlistSortColumn.Last);
        Assert.Equal(vm.Rows.Select(x => x.LastValue).Order(), vm.Rows.Select(x => x.LastValue));

        vm.RemoveCommand.Execute(row);
        Assert.DoesNotContain(row, vm.Rows);
    });
}
