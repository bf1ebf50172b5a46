/*
 * Publishes SPY to the link group once connected and checks the option chain. Expirations load
 * with the first one selected, and exactly one row is marked at the money. At least one row must
 * also get both a call bid and a put ask.
 */
using CYRINO.App.Stores;
using CYRINO.App.Widgets.OptionChain;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class OptionChainWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_linked_underlying_lists_expirations_and_quotes_the_strikes_around_the_money() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 74);
        using var vm = new OptionChainViewModel(
            new OptionChainManager(desk.Ib, desk.MarketData, desk.Cache, TimeProvider.System, NullLogger<OptionChainManager>.Instance),
            desk.Contracts, desk.MarketData, desk.Messages, desk.Orders, desk.Connection, desk.Accounts, desk.Links,
            desk.Navigator, desk.DisplayTime, TimeProvider.System, NullLogger<OptionChainViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);
        new ContractLink(desk.Links, () => null).Publish((await desk.Contracts.ResolveTickerAsync("SPY"))!);

        await TradingDesk.Until(() => vm.Expirations.Count > 0 && vm.Rows.Count > 0);
        Assert.Same(vm.Expirations[0], vm.SelectedExpiration);
        Assert.Single(vm.Rows, x => x.IsAtm);
        // Quotes can arrive after the rows exist, so a separate wait runs for the bid and ask
        // cells.
        await TradingDesk.Until(() => vm.Rows.Any(x => x.CallBid != "—" && x.PutAsk != "—"));
    });
}
