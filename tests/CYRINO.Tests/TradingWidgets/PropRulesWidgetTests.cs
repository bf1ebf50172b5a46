/*
 * Builds a real prop rule manager over in-memory repositories and the desk's broker, account,
 * position, market data and contract services, faking only the Nasdaq client. Adding a prop
 * account must preselect the desk's selected broker account. Saving must leave exactly one row and
 * end editing. The row must then reach the Live state with a daily floor filled in while the
 * manager's watch loop runs.
 */
using CYRINO.App.Widgets.PropRules;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class PropRulesWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_prop_account_added_for_the_broker_account_shows_its_live_equity_and_floors() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 75);
        var accounts = new AccountManager(desk.Broker, desk.Snapshots);
        var rules = new PropRuleManager(new MemoryPropRuleRepository(), desk.Broker, accounts, new PositionManager(desk.Broker, desk.Snapshots),
            desk.MarketData, desk.Contracts,
            new EconomicEventManager(Fake<INasdaqApiClient>.Create().Object, desk.Cache, TimeProvider.System, NullLogger<EconomicEventManager>.Instance),
            new TradeJournalManager(desk.Broker, accounts, new MemoryTradeJournalRepository(), TimeProvider.System, NullLogger<TradeJournalManager>.Instance),
            TimeProvider.System, NullLogger<PropRuleManager>.Instance);
        using var vm = new PropRulesViewModel(rules, desk.Accounts, desk.DisplayTime, NullLogger<PropRulesViewModel>.Instance);
        using var watch = new CancellationTokenSource();
        // The watch loop is started without being awaited and is stopped by cancelling the watch
        // token at the end of the test.
        _ = rules.WatchAsync(watch.Token);

        vm.AddCommand.Execute(null);
        Assert.Equal(desk.Accounts.SelectedAccount, vm.Editor.Account);
        vm.SaveCommand.Execute(null);
        var row = Assert.Single(vm.Accounts);
        Assert.False(vm.IsEditing);

        // The floor is compared to the em dash the row shows while no value has been set.
        await TradingDesk.Until(() => row.StateText == "Live" && row.DailyFloor != "—");
        watch.Cancel();
    });
}
