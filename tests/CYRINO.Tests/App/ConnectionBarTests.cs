/*
 * Switches the program's connection manager to BrokerKind.CTrader and checks that a
 * ConnectionBarViewModel resolved afterwards reports that broker and the not-connected prompt, all
 * within the program's own host over a temporary config folder.
 */
using CYRINO.App.Widgets.ConnectionBar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Tests.Repository;
using Microsoft.Extensions.DependencyInjection;

namespace CYRINO.Tests.App;

[Collection(nameof(AppDataCollection))]
public sealed class ConnectionBarTests
{
    [Fact]
    public Task ChosenCtraderIsKeptWhileLoggedOut() => AppHost.RunAsync(async () =>
    {
        using var app = new AppHost();
        var connection = app.Host.Services.GetRequiredService<IConnectionManager>();

        // The switch is awaited before the bar is resolved, so the bar is built from a manager
        // that already has CTrader chosen and no session.
        await connection.SwitchBrokerAsync(new SwitchBrokerRequest { Broker = BrokerKind.CTrader });
        var bar = app.Host.Services.GetRequiredService<ConnectionBarViewModel>();

        Assert.Equal((BrokerKind.CTrader, true), (connection.ActiveBroker, bar.IsCtrader));
        Assert.Equal("cTrader not connected — click to log in", bar.StateText);
    });
}
