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
    public Task A_prop_account_added_for_the_broker_account_shows_its_live_equity_and_floors() => TradingHost.RunAsync(gateway.Port, async host =>
    {
        var snapshots = new SnapshotCacheManager(host.Cache, TimeProvider.System, NullLogger<SnapshotCacheManager>.Instance);
        var accounts = new AccountManager(host.Broker, snapshots);
        var rules = new PropRuleManager(new MemoryPropRuleRepository(), host.Broker, accounts, new PositionManager(host.Broker, snapshots),
            host.MarketData, host.Contracts,
            new EconomicEventManager(Fake<INasdaqApiClient>.Create().Object, host.Cache, TimeProvider.System, NullLogger<EconomicEventManager>.Instance),
            new TradeJournalManager(host.Broker, accounts, new MemoryTradeJournalRepository(), TimeProvider.System, NullLogger<TradeJournalManager>.Instance),
            TimeProvider.System, NullLogger<PropRuleManager>.Instance);
        using var vm = new PropRulesViewModel(rules, host.Accounts, host.DisplayTime, NullLogger<PropRulesViewModel>.Instance);
        using var watch = new CancellationTokenSource();
        _ = rules.WatchAsync(watch.Token);

        vm.AddCommand.Execute(null);
        Assert.Equal(host.Accounts.SelectedAccount, vm.Editor.Account);
        vm.SaveCommand.Execute(null);
        var row = Assert.Single(vm.Accounts);
        Assert.False(vm.IsEditing);

        await TradingHost.WaitForAsync(() => row.StateText == "Live" && row.DailyFloor != "—");
        watch.Cancel();
    });
}
