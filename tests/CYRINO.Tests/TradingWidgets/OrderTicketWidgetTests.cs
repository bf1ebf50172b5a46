using CYRINO.App.Stores;
using CYRINO.App.Widgets.OrderTicket;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class OrderTicketWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_market_buy_is_refused_at_zero_quantity_then_fills_into_the_position_and_executions() => TradingHost.RunAsync(gateway.Port, async host =>
    {
        var orders = new OrderManager(host.Broker, host.Cache, NullLogger<OrderManager>.Instance);
        var positions = new PositionManager(host.Broker, new SnapshotCacheManager(host.Cache, TimeProvider.System, NullLogger<SnapshotCacheManager>.Instance));
        using var vm = new OrderTicketViewModel(orders, host.Contracts, host.MarketData, host.Connection, host.Messages,
            host.SettingsManager, host.Accounts, host.Links, NullLogger<OrderTicketViewModel>.Instance);
        await TradingHost.WaitForAsync(() => vm.IsConnected);
        new ContractLink(host.Links, () => null).Publish((await host.Contracts.ResolveTickerAsync("AMZN"))!);
        await TradingHost.WaitForAsync(() => vm.HasContract && vm.AskText != "—");
        var before = (await positions.GetPositionsAsync()).Where(x => x.Symbol == "AMZN").Sum(x => x.Quantity);

        vm.SizeText = "0";
        await vm.ReviewCommand.ExecuteAsync(null);
        Assert.False(vm.IsReviewing);
        Assert.False(string.IsNullOrEmpty(vm.ErrorMessage));

        vm.SizeText = "7";
        await vm.ReviewCommand.ExecuteAsync(null);
        Assert.True(vm.IsReviewing);
        await vm.SendCommand.ExecuteAsync(null);
        var order = Assert.Single(vm.Orders);
        await TradingHost.WaitForAsync(() => order.IsFilled);

        Assert.Equal(before + 7, (await positions.GetPositionsAsync()).Where(x => x.Symbol == "AMZN").Sum(x => x.Quantity));
        var executions = await new ExecutionManager(host.Broker, host.Cache, TimeProvider.System).GetExecutionsAsync(vm.SelectedAccount!);
        Assert.Contains(executions.Value, x => x.Symbol == "AMZN");
    });
}
