/*
 * Places a market buy through the desk and waits for its fill to appear in the executions view
 * model. It then checks the fill's quantity, symbol and commission.
 */
using CYRINO.App.Widgets.Executions;
using CYRINO.Contracts.Enums;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class ExecutionsWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_filled_market_order_shows_as_the_days_fill_with_its_commission() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 43);
        var vm = new ExecutionsViewModel(new ExecutionManager(desk.Broker, desk.Cache, TimeProvider.System), desk.Connection,
            desk.Accounts, desk.Links, desk.DisplayTime, NullLogger<ExecutionsViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);

        var id = await desk.PlaceAsync(OrderAction.Buy);
        // While the order is missing from the list, each poll calls Refresh to fetch executions
        // again. The wait ends once the order id shows up.
        await TradingDesk.Until(() => { if (vm.Executions.All(x => x.Execution.OrderId != id)) vm.Refresh(); return vm.Executions.Any(x => x.Execution.OrderId == id); });
        var fill = vm.Executions.Single(x => x.Execution.OrderId == id).Execution;
        // PlaceAsync is expected to have bought 10 AAPL shares.
        Assert.Equal((10m, "AAPL"), (fill.Shares, fill.Symbol));
        Assert.True(fill.Commission > 0);
        vm.Dispose();
    });
}
