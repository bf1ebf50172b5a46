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
    public Task A_symbol_added_by_ticker_streams_quotes_sorts_in_and_leaves_on_remove() => TradingHost.RunAsync(gateway.Port, async host =>
    {
        using var vm = new WatchlistViewModel(new WatchlistManager(host.Settings, host.Contracts, NullLogger<WatchlistManager>.Instance),
            host.Contracts, host.MarketData, host.Connection, host.Messages, host.SettingsManager,
            Fake<ISharesOutstandingManager>.Create().Object, host.Charts, host.Links, TimeProvider.System, NullLogger<WatchlistViewModel>.Instance);
        await TradingHost.WaitForAsync(() => vm.IsConnected);

        await vm.AddTickerAsync("AAPL");
        var row = Assert.Single(vm.Rows, x => x.Symbol == "AAPL");
        await TradingHost.WaitForAsync(() => vm.Rows.All(x => x.LastValue > 0));

        vm.SortBy(WatchlistSortColumn.Last);
        Assert.Equal(vm.Rows.Select(x => x.LastValue).Order(), vm.Rows.Select(x => x.LastValue));

        vm.RemoveCommand.Execute(row);
        Assert.DoesNotContain(row, vm.Rows);
    });
}
