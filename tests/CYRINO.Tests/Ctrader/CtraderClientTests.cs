using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Ctrader;

namespace CYRINO.Tests.Ctrader;

/// <summary>The cTrader client against the Open API stand-in, dialled through LT_CTRADER_ENDPOINT.</summary>
public sealed class CtraderClientTests(CtraderStubFixture stub) : IClassFixture<CtraderStubFixture>
{
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(20);

    private async Task<CtraderApiClient> ConnectAsync()
    {
        var client = stub.CreateClient();
        await client.ConnectAsync(CtraderStubFixture.Request()).WaitAsync(Wait);
        return client;
    }

    private static async Task<ContractDto> FindAsync(CtraderApiClient client, string text) =>
        Assert.Single(await client.SearchInstrumentsAsync(new InstrumentSearchDto { Text = text })).Contract;

    [Fact]
    public async Task Connects_with_app_and_account_auth_and_finds_symbols()
    {
        var accounts = await stub.CreateClient().GetAccountsAsync(CtraderStubFixture.App, CtraderStubFixture.AccessToken).WaitAsync(Wait);
        Assert.Contains(accounts, x => x.AccountId == CtraderStubFixture.AccountId && !x.IsLive);

        var client = await ConnectAsync();
        Assert.True(client.IsConnected);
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

        var last = await placed.Statuses.LastAsync().AsTask().WaitAsync(Wait);
        Assert.Equal(OrderStatusKind.Filled, last.Kind);
        Assert.Equal(2000, last.Filled);

        var positions = await client.GetPositionsAsync();
        Assert.Contains(positions, x => x.Symbol == "USDJPY" && x.Quantity == -2000);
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
