/*
 * Connects IbkrClient to the gateway from IbGatewayFixture and checks that a contract lookup for
 * an unknown symbol fails with IbkrException code 200.
 */
using IBKR.Net;

namespace CYRINO.Tests.IbkrNet;

public class IbkrClientTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    private static readonly Contract Stock = new() { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" };

    private Task<IbkrClient> ConnectAsync(int clientId) =>
        IbkrClient.ConnectAsync(new IbkrClientOptions { Port = gateway.Port, ClientId = clientId });

    [Fact]
    public async Task Unknown_symbol_ends_the_lookup_with_error_200()
    {
        await using var client = await ConnectAsync(3);

        // The with expression keeps the type, exchange and currency and swaps only the symbol.
        var error = await Assert.ThrowsAsync<IbkrException>(
            () => client.GetContractDetailsAsync(Stock with { Symbol = "NOSUCHSYM" }));

        Assert.Equal(200, error.Code);
    }
}
