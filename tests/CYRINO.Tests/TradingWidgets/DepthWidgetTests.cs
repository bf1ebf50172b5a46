using System.Globalization;
using CYRINO.App.Stores;
using CYRINO.App.Widgets.Depth;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class DepthWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_linked_symbol_fills_the_ladder_with_asks_above_bids() => TradingHost.RunAsync(gateway.Port, async host =>
    {
        using var vm = new DepthViewModel(new MarketDepthManager(host.Broker, NullLogger<MarketDepthManager>.Instance),
            host.Contracts, host.Charts, host.Connection, host.Links, NullLogger<DepthViewModel>.Instance);
        await TradingHost.WaitForAsync(() => vm.IsConnected);
        new ContractLink(host.Links, () => null).Publish((await host.Contracts.ResolveTickerAsync("MSFT"))!);

        await TradingHost.WaitForAsync(() => vm.Asks.Any(x => x.IsBest) && vm.Bids.Any(x => x.IsBest));
        static double Best(IEnumerable<DepthLevelViewModel> side) => double.Parse(side.First(x => x.IsBest).PriceText!, NumberStyles.Any, CultureInfo.CurrentCulture);
        Assert.True(Best(vm.Asks) > Best(vm.Bids));
    });
}
