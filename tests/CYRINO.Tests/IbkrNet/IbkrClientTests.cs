using IBKR.Net;

namespace CYRINO.Tests.IbkrNet;

public class IbkrClientTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    private static readonly Contract Stock = new() { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" };

    private Task<IbkrClient> ConnectAsync(int clientId, int? maxServerVersion = null) =>
        IbkrClient.ConnectAsync(new IbkrClientOptions { Port = gateway.Port, ClientId = clientId, MaxServerVersion = maxServerVersion });

    [Fact]
    public async Task Connect_negotiates_version_178_and_lists_the_accounts()
    {
        await using var client = await ConnectAsync(1);

        Assert.True(client.IsConnected);
        Assert.Equal(IbkrClient.OrderProtocolVersion, client.ServerVersion);
        Assert.NotEmpty(client.ManagedAccounts);
    }

    [Fact]
    public async Task Contract_lookup_returns_the_details_of_a_known_symbol()
    {
        await using var client = await ConnectAsync(2);

        var details = await client.GetContractDetailsAsync(Stock);

        var match = Assert.Single(details);
        Assert.Equal("AAPL", match.Contract.Symbol);
        Assert.True(match.Contract.ConId > 0);
    }

    [Fact]
    public async Task Unknown_symbol_ends_the_lookup_with_error_200()
    {
        await using var client = await ConnectAsync(3);

        var error = await Assert.ThrowsAsync<IbkrException>(
            () => client.GetContractDetailsAsync(Stock with { Symbol = "NOSUCHSYM" }));

        Assert.Equal(200, error.Code);
    }

    [Fact]
    public async Task Quote_stream_delivers_a_price_tick()
    {
        await using var client = await ConnectAsync(4);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        var tick = await client.SubscribeMarketDataAsync(Stock).FirstAsync(t => t.Price is > 0, timeout.Token);

        Assert.Contains(tick.Field, new[] { 1, 2, 4, 6, 7, 9, 14 });
    }

    [Fact]
    public async Task Market_order_reports_Filled_with_its_quantity()
    {
        await using var client = await ConnectAsync(105, IbkrClient.OrderProtocolVersion);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        var placed = await client.PlaceOrderAsync(Stock, new Order { Action = "BUY", Quantity = 3, OrderType = "MKT" });
        var statuses = await placed.Statuses.ToListAsync(timeout.Token);

        Assert.Equal("Filled", statuses[^1].Status);
        Assert.Equal(3m, statuses[^1].Filled);
        Assert.Equal(placed.OrderId, statuses[^1].OrderId);
    }
}
