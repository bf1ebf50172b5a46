/*
 * Checks the depth ladder. Once connected, an MSFT contract is published to the link group, and
 * the test waits for a best ask and a best bid, then checks that the best ask is priced above the
 * best bid.
 */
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
    public Task A_linked_symbol_fills_the_ladder_with_asks_above_bids() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 73);
        using var vm = new DepthViewModel(new MarketDepthManager(desk.Broker, NullLogger<MarketDepthManager>.Instance),
            desk.Contracts, desk.Charts, desk.Connection, desk.Links, NullLogger<DepthViewModel>.Instance);
        // Waits for the connection before publishing the contract.
        await TradingDesk.Until(() => vm.IsConnected);
        new ContractLink(desk.Links, () => null).Publish((await desk.Contracts.ResolveTickerAsync("MSFT"))!);

        await TradingDesk.Until(() => vm.Asks.Any(x => x.IsBest) && vm.Bids.Any(x => x.IsBest));
        // Parses with NumberStyles.Any and the current culture, so PriceText's group separators
        // and decimal mark are accepted.
        static double Best(IEnumerable<DepthLevelViewModel> side) => double.Parse(side.First(x => x.IsBest).PriceText!, NumberStyles.Any, CultureInfo.CurrentCulture);
        Assert.True(Best(vm.Asks) > Best(vm.Bids));
    });
}
