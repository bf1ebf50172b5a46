/*
 * Exercises the order ticket against the IB gateway fixture. A zero size is refused at review,
 * then a size of 7 is reviewed and sent, and the test waits for the order to fill. It then checks
 * that the AMZN position grew by exactly 7 from its starting sum. Finally, the day's executions
 * for the selected account must include AMZN.
 */
using CYRINO.App.Stores;
using CYRINO.App.Widgets.OrderTicket;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class OrderTicketWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task A_market_buy_is_refused_at_zero_quantity_then_fills_into_the_position_and_executions() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 72);
        var positions = new PositionManager(desk.Broker, desk.Snapshots);
        using var vm = new OrderTicketViewModel(desk.Orders, desk.Contracts, desk.MarketData, desk.Connection, desk.Messages,
            desk.SettingsManager, desk.Accounts, desk.Links, NullLogger<OrderTicketViewModel>.Instance);
        await TradingDesk.Until(() => vm.IsConnected);
        new ContractLink(desk.Links, () => null).Publish((await desk.Contracts.ResolveTickerAsync("AMZN"))!);
        // Waits for an ask price, so the ticket has a quote before review.
        await TradingDesk.Until(() => vm.HasContract && vm.AskText != "—");
        // Summed before trading, since the account may already hold AMZN.
        var before = (await positions.GetPositionsAsync()).Where(x => x.Symbol == "AMZN").Sum(x => x.Quantity);

        vm.SizeText = "0";
        // With size 0, review is refused: IsReviewing stays false and an error message is set.
        await vm.ReviewCommand.ExecuteAsync(null);
        Assert.False(vm.IsReviewing);
        Assert.False(string.IsNullOrEmpty(vm.ErrorMessage));

        vm.SizeText = "7";
        await vm.ReviewCommand.ExecuteAsync(null);
        Assert.True(vm.IsReviewing);
        await vm.SendCommand.ExecuteAsync(null);
        // Exactly one order must be listed on the ticket after sending.
        var order = Assert.Single(vm.Orders);
        await TradingDesk.Until(() => order.IsFilled);

        Assert.Equal(before + 7, (await positions.GetPositionsAsync()).Where(x => x.Symbol == "AMZN").Sum(x => x.Quantity));
        var executions = await new ExecutionManager(desk.Broker, desk.Cache, TimeProvider.System).GetExecutionsAsync(vm.SelectedAccount!);
        Assert.Contains(executions.Value, x => x.Symbol == "AMZN");
        vm.Dispose(); // the ticket window disposes it on close, then the host's container again
    });
}
