/*
 * Checks the positions view model on the shared gateway in two tests. In the first, a filled
 * market buy of 10 AAPL must show as a row with unrealized P&L, and a quick exit must remove it.
 * In the second, the order manager is a fake whose exit answer is order 7 with a single Cancelled
 * status. Positions still come from the real broker, so the buy and the cleanup sell go through
 * the desk's own order manager.
 */
using CYRINO.App.Widgets.Positions;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class PositionsWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_filled_market_buy_shows_as_a_position_with_live_pnl_and_quick_exit_closes_it() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 41);
        var vm = new PositionsViewModel(new PositionManager(desk.Broker, desk.Snapshots), desk.Orders, desk.Messages, desk.Connection,
            desk.Accounts, desk.Links, desk.Navigator, desk.DisplayTime, NullLogger<PositionsViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);

        await desk.PlaceAsync(OrderAction.Buy);
        // Quantity is compared as the text "10", matching the 10 shares PlaceAsync always orders.
        // A non-null UnrealizedValue shows that a price has reached the row.
        await TradingDesk.Until(() => vm.Positions.Any(x => x.Symbol == "AAPL" && x.Quantity == "10" && x.UnrealizedValue is not null));
        Assert.Contains("1 positions", vm.TotalsText);

        // Single only holds if the gateway had no other open position when the test began. The
        // cleanup sell in the other test keeps the gateway flat for this one.
        await vm.QuickExitCommand.ExecuteAsync(vm.Positions.Single());
        await TradingDesk.Until(() => vm.Positions.Count == 0);
        vm.Dispose();
    });

    [Fact]
    public Task A_quick_exit_cancelled_by_the_broker_leaves_the_row_able_to_exit_again() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 42);
        var (orders, fake) = Fake<IOrderManager>.Create();
        fake.Answers[nameof(IOrderManager.ExitPositionAsync)] = _ => Task.FromResult(new PlacedOrderDto { OrderId = 7, Statuses = CancelledAsync() });
        var vm = new PositionsViewModel(new PositionManager(desk.Broker, desk.Snapshots), orders, desk.Messages, desk.Connection,
            desk.Accounts, desk.Links, desk.Navigator, desk.DisplayTime, NullLogger<PositionsViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);
        await desk.PlaceAsync(OrderAction.Buy);
        await TradingDesk.Until(() => vm.Positions.Any(x => x.Symbol == "AAPL"));
        var row = vm.Positions.Single();

        try
        {
            await vm.QuickExitCommand.ExecuteAsync(row);
            // The fake's Cancelled status arrives asynchronously, so the row's CanQuickExit is
            // polled rather than read once.
            await TradingDesk.Until(() => row.CanQuickExit);
        }
        finally
        {
            // The position is closed for real, so the gateway is flat again for the other test.
            await desk.PlaceAsync(OrderAction.Sell);
            await TradingDesk.Until(() => vm.Positions.Count == 0);
            vm.Dispose();
        }
    });

    private static async IAsyncEnumerable<OrderStatusDto> CancelledAsync()
    {
        // Task.Yield keeps the first MoveNextAsync from completing synchronously. The status
        // therefore arrives after the exit call has handed back its result.
        await Task.Yield();
        yield return new OrderStatusDto { OrderId = 7, Status = "Cancelled", Kind = OrderStatusKind.Cancelled, IsDone = true };
    }
}
