/*
 * Drives the orders view model against the IB gateway fixture. A limit buy placed through the desk
 * must show up as a row that can be cancelled and modified. The cancel command must then take the
 * row off the list and write a cancel message to the message log.
 */
using CYRINO.App.Widgets.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class OrdersWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_working_limit_order_is_listed_and_cancelling_it_takes_it_off_the_list() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 42);
        var vm = new OrdersViewModel(desk.Orders, desk.Connection, desk.Messages, desk.Accounts, desk.Links, desk.DisplayTime,
            desk.Navigator, NullLogger<OrdersViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);

        var id = await desk.PlaceAsync(OrderAction.Buy, OrderType.Limit, 1m);
        await TradingDesk.Until(() => vm.Orders.Any(x => x.OrderId == id));
        var order = vm.Orders.Single(x => x.OrderId == id);
        Assert.True(order.CanCancel && order.CanModify);

        // Removal is polled with Until rather than asserted right after the command, since the row
        // leaves only when the update comes through.
        await vm.CancelOrderCommand.ExecuteAsync(order);
        await TradingDesk.Until(() => vm.Orders.All(x => x.OrderId != id));
        Assert.Contains(desk.Messages.GetAll(), x => x.Text.StartsWith($"Cancel requested for order {id}"));
        vm.Dispose();
    });
}
