using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Ctrader;
using CYRINO.Domain.Managers;
using CYRINO.Tests.Domain;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ctrader;

/// <summary>The cTrader client against the Open API stand-in, dialled through LT_CTRADER_ENDPOINT.</summary>
public sealed class CtraderClientTests(CtraderStubFixture stub) : IClassFixture<CtraderStubFixture>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    /// <summary>
    /// Connects with the fixture's demo account, app and access token.
    /// </summary>
    private async Task<CtraderApiClient> ConnectAsync()
    {
        var client = stub.CreateClient();
        await client.ConnectAsync(CtraderStubFixture.Request()).WaitAsync(Wait);
        return client;
    }

    /// <summary>
    /// Assert.Single fails the test unless the search gives exactly one match.
    /// </summary>
    private static async Task<ContractDto> FindAsync(CtraderApiClient client, string text) =>
        Assert.Single(await client.SearchInstrumentsAsync(new InstrumentSearchDto { Text = text })).Contract;

    [Fact]
    public async Task Connects_with_app_and_account_auth_and_finds_symbols()
    {
        // The account list comes from the app and access token alone, before any session is open,
        // and the demo account must not be live.
        var accounts = await stub.CreateClient().GetAccountsAsync(CtraderStubFixture.App, CtraderStubFixture.AccessToken).WaitAsync(Wait);
        Assert.Contains(accounts, x => x.AccountId == CtraderStubFixture.AccountId && !x.IsLive);

        var client = await ConnectAsync();
        Assert.True(client.IsConnected);
        // After connecting, the client lists the account id as the string "40001".
        Assert.Equal(["40001"], client.Accounts);
        Assert.Equal("GBPUSD", (await FindAsync(client, "GBPUSD")).Symbol);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task Streams_spot_quotes()
    {
        var client = await ConnectAsync();
        using var cancel = new CancellationTokenSource(Wait);
        var fields = new HashSet<QuoteField>();
        await foreach (var tick in client.SubscribeMarketDataAsync(await FindAsync(client, "EURUSD"), cancel.Token))
        {
            Assert.True(tick.Price > 0);
            // Add is true only for a field not seen before, so the loop stops as soon as both a
            // bid and an ask have arrived.
            if (fields.Add(tick.Field) && fields.IsSupersetOf([QuoteField.Bid, QuoteField.Ask])) break;
        }

        await client.DisconnectAsync();
    }

    [Fact]
    public async Task A_market_order_fills_and_opens_its_position()
    {
        var client = await ConnectAsync();
        var contract = await FindAsync(client, "USDJPY");
        var placed = await client.PlaceOrderAsync(contract, new OrderDto
        {
            Action = OrderAction.Sell, OrderType = OrderType.Market, Quantity = 2000, TimeInForce = TimeInForce.Ioc,
        });

        // LastAsync waits for the status stream to complete, so the last item is the final state
        // of the IOC order.
        var last = await placed.Statuses.LastAsync().AsTask().WaitAsync(Wait);
        Assert.Equal(OrderStatusKind.Filled, last.Kind);
        Assert.Equal(2000, last.Filled);

        var positions = await client.GetPositionsAsync();
        // A sell opens a short, which shows as a negative quantity of 2000.
        Assert.Contains(positions, x => x.Symbol == "USDJPY" && x.Quantity == -2000);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task Reads_bars_ticks_and_streams_a_live_bar()
    {
        var client = await ConnectAsync();
        var contract = await FindAsync(client, "EURUSD");
        // Two days of two-hour bars is at most 24 bars. The test accepts 20 to 25 and requires
        // that no two neighbours are more than two hours apart.
        var bars = await client.GetBarsAsync(contract, ChartTimeframe.TwoHours, HistoryDurationDto.Days(2), BarSource.Midpoint, false);
        Assert.InRange(bars.Count, 20, 25);
        Assert.All(bars.Zip(bars.Skip(1)), x => Assert.Equal(TimeSpan.FromHours(2), x.Second.Time - x.First.Time));
        Assert.Equal(50, (await client.GetHistoricalTicksAsync(contract, IBKR.Net.HistoricalTickType.BidAsk, 50, DateTimeOffset.UtcNow, false)).Count);

        using var cancel = new CancellationTokenSource(Wait);
        // Await using disposes the enumerator, which ends the live-bar subscription even when an
        // assertion fails.
        await using var live = client.SubscribeLiveBarsAsync(contract, ChartTimeframe.OneMinute, cancel.Token).GetAsyncEnumerator();
        Assert.True(await live.MoveNextAsync());
        Assert.True(live.Current.Close > 0);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task Streams_both_sides_of_the_book()
    {
        var client = await ConnectAsync();
        using var cancel = new CancellationTokenSource(Wait);
        var sides = new HashSet<IBKR.Net.MarketDepthSide>();
        await foreach (var row in client.SubscribeMarketDepthAsync(await FindAsync(client, "EURUSD"), 5, false, cancel.Token))
        {
            // With a depth of 5, rows are placed at positions 0 to 4. The loop ends once bids and
            // asks have both been seen.
            Assert.InRange(row.Position, 0, 4);
            if (sides.Add(row.Side) && sides.Count == 2) break;
        }

        await client.DisconnectAsync();
    }

    [Fact]
    public async Task A_limit_order_is_amended_then_cancelled()
    {
        var client = await ConnectAsync();
        var placed = await client.PlaceOrderAsync(await FindAsync(client, "EURGBP"), new OrderDto
        {
            Action = OrderAction.Buy, OrderType = OrderType.Limit, Quantity = 1000, LimitPrice = 0.5m, TimeInForce = TimeInForce.Gtc,
        });
        // The order must still be working for exactly one open order to carry its id.
        var order = Assert.Single(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId);

        await client.ModifyOrderAsync(order, new OrderChangeDto { LimitPrice = 0.55m });
        // The amended price is read back from the open orders, not from the request.
        Assert.Equal(0.55, Assert.Single(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId).LimitPrice);
        await client.CancelOrderAsync(placed.OrderId);
        Assert.DoesNotContain(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task A_protected_position_closes_into_the_history()
    {
        var client = await ConnectAsync();
        // Starting one second back keeps this test's fills inside the history window.
        var from = DateTimeOffset.UtcNow.AddSeconds(-1);
        var placed = await client.PlaceOrderAsync(await FindAsync(client, "GBPUSD"), new OrderDto
        {
            Action = OrderAction.Buy, OrderType = OrderType.Market, Quantity = 1000, TimeInForce = TimeInForce.Ioc,
        });
        await placed.Statuses.LastAsync().AsTask().WaitAsync(Wait);
        var position = (await client.GetPositionsAsync()).Last(x => x.Symbol == "GBPUSD");

        // Sets only a stop loss; null leaves the take profit unset.
        await client.ModifyPositionProtectionAsync(position, 1.0m, null);
        Assert.Equal(1.0, (await client.GetPositionsAsync()).Single(x => x.PositionId == position.PositionId).StopLoss);
        var closed = await client.ClosePositionAsync(position);
        Assert.Equal(OrderStatusKind.Filled, (await closed.Statuses.LastAsync().AsTask().WaitAsync(Wait)).Kind);
        Assert.DoesNotContain(await client.GetPositionsAsync(), x => x.PositionId == position.PositionId);

        var history = await client.GetAccountHistoryAsync(from.AddDays(-1), DateTimeOffset.UtcNow.AddSeconds(1));
        Assert.Contains(history.CashMovements, x => x.Kind == CashMovementKind.Deposit && x.Amount == 10000);
        Assert.Contains(history.Balances, x => x.Time >= from);
        // The opening buy and the closing sell make two GBPUSD executions since from.
        Assert.Equal(2, (await client.GetPastExecutionsAsync(from, DateTimeOffset.UtcNow.AddSeconds(1))).Count(x => x.Symbol == "GBPUSD"));
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task The_order_manager_protects_a_short_and_edits_a_working_limit_order()
    {
        // Sets up the domain validators before OrderManager handles requests.
        DomainHost.UseValidators();
        var client = await ConnectAsync();
        // The cache manager is a bare fake, so it plays no part in these calls.
        var orders = new OrderManager(client, Fake<ICacheManager>.Create().Object, NullLogger<OrderManager>.Instance);
        var contract = await FindAsync(client, "USDJPY");
        var sold = await client.PlaceOrderAsync(contract, new OrderDto
        {
            Action = OrderAction.Sell, OrderType = OrderType.Market, Quantity = 1000, TimeInForce = TimeInForce.Ioc,
        });
        await sold.Statuses.LastAsync().AsTask().WaitAsync(Wait);
        var position = (await client.GetPositionsAsync()).Last(x => x.Symbol == "USDJPY");

        // For a short, the stop at 200 sits above and the target at 100 below, and the manager
        // must pass them to the broker.
        await orders.ModifyPositionProtectionAsync(new ModifyPositionProtectionRequest { Position = position, StopLoss = 200m, TakeProfit = 100m });
        Assert.Equal(200, (await client.GetPositionsAsync()).Single(x => x.PositionId == position.PositionId).StopLoss);

        var placed = await client.PlaceOrderAsync(contract, new OrderDto
        {
            Action = OrderAction.Buy, OrderType = OrderType.Limit, Quantity = 1000, LimitPrice = 100m, TimeInForce = TimeInForce.Gtc,
        });
        var order = Assert.Single(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId);
        await orders.ModifyOrderAsync(new ModifyOrderRequest { Order = order, LimitPrice = 110m });
        Assert.Equal(110, Assert.Single(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId).LimitPrice);
        await client.CancelOrderAsync(placed.OrderId);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task A_closed_position_comes_down_the_positions_stream_with_quantity_zero()
    {
        var client = await ConnectAsync();
        var placed = await client.PlaceOrderAsync(await FindAsync(client, "XAUUSD"), new OrderDto
        {
            Action = OrderAction.Buy, OrderType = OrderType.Market, Quantity = 1, TimeInForce = TimeInForce.Ioc,
        });
        await placed.Statuses.LastAsync().AsTask().WaitAsync(Wait);
        var position = (await client.GetPositionsAsync()).Last(x => x.Symbol == "XAUUSD");

        using var cancel = new CancellationTokenSource(Wait);
        // The filter keeps only this position. The first item is its current state, with quantity
        // 1.
        await using var stream = client.SubscribePositionsAsync(cancel.Token).Where(x => x.PositionId == position.PositionId).GetAsyncEnumerator();
        Assert.True(await stream.MoveNextAsync());
        Assert.Equal(1, stream.Current.Quantity);
        await (await client.ClosePositionAsync(position)).Statuses.LastAsync().AsTask().WaitAsync(Wait);
        // Updates are skipped until one with quantity zero comes. If the stream ends first, the
        // assertion below fails.
        while (await stream.MoveNextAsync() && stream.Current.Quantity != 0)
        {
        }

        Assert.Equal(0, stream.Current.Quantity);
        await client.DisconnectAsync();
    }

    [Fact]
    public async Task A_refused_token_is_an_auth_error()
    {
        var error = await Assert.ThrowsAsync<CtraderRequestException>(() =>
            stub.CreateClient().ConnectAsync(CtraderStubFixture.Request("not-a-token")).WaitAsync(Wait));
        Assert.Equal(CtraderErrors.AccessTokenInvalid, error.Code);
        Assert.Equal(BrokerErrorKind.Auth, error.Kind);
    }
}
