using CYRINO.App.Stores;
using CYRINO.App.Widgets.OptionChain;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class OptionChainWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_linked_underlying_lists_expirations_and_quotes_the_strikes_around_the_money() => TradingHost.RunAsync(gateway.Port, async host =>
    {
        var orders = new OrderManager(host.Broker, host.Cache, NullLogger<OrderManager>.Instance);
        using var vm = new OptionChainViewModel(
            new OptionChainManager(host.Ib, host.MarketData, host.Cache, TimeProvider.System, NullLogger<OptionChainManager>.Instance),
            host.Contracts, host.MarketData, host.Messages, orders, host.Connection, host.Accounts, host.Links,
            new OrderTicketNavigator(), host.DisplayTime, TimeProvider.System, NullLogger<OptionChainViewModel>.Instance);
        await TradingHost.WaitForAsync(() => vm.IsConnected);
        new ContractLink(host.Links, () => null).Publish((await host.Contracts.ResolveTickerAsync("SPY"))!);

        await TradingHost.WaitForAsync(() => vm.Expirations.Count > 0 && vm.Rows.Count > 0);
        Assert.Same(vm.Expirations[0], vm.SelectedExpiration);
        Assert.Single(vm.Rows, x => x.IsAtm);
        await TradingHost.WaitForAsync(() => vm.Rows.Any(x => x.CallBid != "—" && x.PutAsk != "—"));
    });
}
