/*
 * Connects to the IB gateway fixture and places a buy order. It then waits until the account view
 * model shows net liquidation, USD currency, daily P&L and an update time, with the connect hint
 * hidden.
 */
using CYRINO.App.Widgets.Account;
using CYRINO.Contracts.Enums;
using CYRINO.Domain.Managers;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

public class AccountWidgetTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    [Fact]
    public Task The_selected_accounts_summary_and_pnl_stream_in_once_connected() => TradingDesk.OnUiThread(async () =>
    {
        var desk = await TradingDesk.ConnectAsync(gateway.Port, 44);
        var vm = new AccountViewModel(new AccountManager(desk.Broker, desk.Snapshots), desk.Connection, desk.Accounts, desk.DisplayTime,
            NullLogger<AccountViewModel>.Instance);

        await desk.PlaceAsync(OrderAction.Buy);
        // Polls until every value has arrived, because they stream in over time.
        await TradingDesk.Until(() => vm.NetLiquidation != "—" && vm.Currency == "USD" && vm.DailyPnl != "—" && vm.UpdatedText is not null);
        Assert.False(vm.ShowConnectHint);
        vm.Dispose();
    });
}
