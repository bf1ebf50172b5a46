using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Ibkr;
using CYRINO.Tests.IbkrNet;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ibkr;

public class IbkrApiClientTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    private async Task<IBrokerClient> ConnectAsync(int clientId)
    {
        var client = new IbkrApiClient(NullLogger<IbkrApiClient>.Instance);
        await client.ConnectAsync(BrokerConnectRequest.ForIbkr(new ConnectRequest { Host = "127.0.0.1", Port = gateway.Port, ClientId = clientId }));
        return client;
    }

    private static async Task<ContractDto> FindAsync(IBrokerClient client) =>
        Assert.Single(await client.SearchContractsAsync(new ContractDto { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" })).Contract;

    [Fact]
    public async Task Connects_and_answers_a_contract_search_and_a_quote_snapshot()
    {
        var client = await ConnectAsync(21);

        Assert.True(client.IsConnected);
        Assert.NotEmpty(client.Accounts);
        var contract = await FindAsync(client);
        Assert.True(contract.ConId > 0);
        var ticks = await client.GetMarketDataSnapshotAsync(contract);
        Assert.Contains(ticks, x => x.Price > 0);

        await client.DisconnectAsync();
        Assert.False(client.IsConnected);
    }

    [Fact]
    public async Task A_working_limit_order_of_its_own_can_be_modified()
    {
        var client = await ConnectAsync(22);
        var placed = await client.PlaceOrderAsync(await FindAsync(client),
            new OrderDto { Action = OrderAction.Buy, OrderType = OrderType.Limit, Quantity = 1, LimitPrice = 1m, TimeInForce = TimeInForce.Day });
        await foreach (var _ in placed.Statuses)
            break;
        var open = Assert.Single(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId);

        Assert.Null(OrderHelpers.GetModifyBlock(open, client.IsOwnOrder(open), client.Capabilities));
        await client.ModifyOrderAsync(open, new OrderChangeDto { LimitPrice = 2m });

        Assert.Equal(2, Assert.Single(await client.GetOpenOrdersAsync(), x => x.OrderId == placed.OrderId).LimitPrice);
        await client.CancelOrderAsync(placed.OrderId);
        await client.DisconnectAsync();
    }
}
