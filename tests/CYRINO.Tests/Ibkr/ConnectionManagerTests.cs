using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Domain.Brokers;
using CYRINO.Domain.Managers;
using CYRINO.Ibkr;
using CYRINO.Tests.Domain;
using CYRINO.Tests.IbkrNet;
using DrabeTia.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.Ibkr;

public class ConnectionManagerTests(IbGatewayFixture gateway) : IClassFixture<IbGatewayFixture>
{
    /// <summary>
    /// Keeps settings in memory so the tests can read back the endpoint the manager saved.
    /// </summary>
    private sealed class Settings : ISettingsRepository
    {
        public SettingsEntity Value { get; private set; } = new();
        public SettingsEntity Get() => Value;
        public void Save(SettingsEntity settings) => Value = settings;
    }

    /// <summary>
    /// The time only moves when a test adds to Now, so reconnect delays pass at once and exactly.
    /// </summary>
    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = DateTimeOffset.UtcNow;
        public override DateTimeOffset GetUtcNow() => Now;
    }

    /// <summary>
    /// Scans this assembly by convention and registers the built host with DrabeTia before any test
    /// runs.
    /// </summary>
    static ConnectionManagerTests()
    {
        var builder = Host.CreateApplicationBuilder();
        AssemblyScan.AddConventionServices(builder.Services, typeof(ConnectionManagerTests).Assembly, AppContext.BaseDirectory, "CYRINO");
        builder.Build().UseDrabeTiaDependencyInjection();
    }

    private static (ConnectionManager Manager, IbkrApiClient Ib, Settings Settings, Clock Clock) Create()
    {
        var ib = new IbkrApiClient(NullLogger<IbkrApiClient>.Instance);
        var settings = new Settings();
        var clock = new Clock();
        return (new ConnectionManager(new BrokerClientSelector([ib], settings), null!, settings, clock, NullLogger<ConnectionManager>.Instance), ib, settings, clock);
    }

    [Fact]
    public async Task A_dropped_session_is_reconnected_to_the_saved_endpoint_once_the_first_delay_has_passed()
    {
        var (manager, ib, settings, clock) = Create();
        await manager.ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = gateway.Port, ClientId = 31 });
        Assert.Equal(ConnectionState.Connected, manager.Status.State);
        // A successful connect saves its port and client id as the endpoint to reconnect to.
        Assert.Equal((gateway.Port, 31), (settings.Value.Connection.Port, settings.Value.Connection.ClientId));

        // The client is disconnected under the manager, which learns of the drop only on the next
        // health check.
        await ib.DisconnectAsync();
        await manager.CheckHealthAsync();
        // While reconnecting, the manager reports no capabilities.
        Assert.Equal(ConnectionState.Reconnecting, manager.Status.State);
        Assert.Equal(BrokerCapabilities.None, manager.Capabilities);
        // The clock has not moved, so this check must not reconnect yet.
        await manager.CheckHealthAsync();
        Assert.False(ib.IsConnected);

        // Moving the clock by exactly the first delay is enough for the next check to reconnect.
        clock.Now += ConnectionHelpers.GetReconnectDelay(0);
        await manager.CheckHealthAsync();
        Assert.Equal(ConnectionState.Connected, manager.Status.State);
        Assert.True(ib.IsConnected);
        await manager.DisconnectAsync();
    }

    [Fact]
    public async Task A_failed_reconnect_backs_off_and_a_deliberate_disconnect_ends_the_reconnecting()
    {
        var (manager, ib, _, clock) = Create();
        var own = new IbGatewayFixture();
        await manager.ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = own.Port, ClientId = 32 });
        own.Dispose();
        // Polls for up to 100 × 50 ms = 5 seconds until the client notices the gateway is gone.
        for (var i = 0; i < 100 && ib.IsConnected; i++)
            await Task.Delay(50);

        // The first check finds the drop, and after the first delay the second check tries and
        // fails against the closed gateway.
        await manager.CheckHealthAsync();
        clock.Now += ConnectionHelpers.GetReconnectDelay(0);
        await manager.CheckHealthAsync();
        Assert.Equal((ConnectionState.Reconnecting, 1), (manager.Status.State, manager.Status.ReconnectAttempt));
        // After one failed attempt, the next is due one attempt-1 delay after the current clock
        // time.
        Assert.Equal(clock.Now + ConnectionHelpers.GetReconnectDelay(1), manager.Status.NextAttemptAt);

        await manager.DisconnectAsync();
        clock.Now += TimeSpan.FromHours(1);
        await manager.CheckHealthAsync();
        // An hour later the check has still not reconnected, and IB stays the active broker.
        Assert.Equal((ConnectionState.Disconnected, BrokerKind.InteractiveBrokers), (manager.Status.State, manager.ActiveBroker));
    }

    [Fact]
    public async Task Recording_the_trade_journal_on_an_IB_connection_reads_todays_fills_without_a_warning()
    {
        var (manager, ib, settings, clock) = Create();
        await manager.ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = gateway.Port, ClientId = 33 });
        List<string> warnings = [];
        var (log, logFake) = Fake<ILogger<TradeJournalManager>>.Create();
        // Records every log call at warning level or above. Argument 0 is the level and argument 2
        // the state that carries the message.
        logFake.Answers[nameof(ILogger.Log)] = args => { if ((LogLevel)args[0]! >= LogLevel.Warning) warnings.Add($"{args[2]}"); return null; };
        var (accounts, accountsFake) = Fake<IAccountManager>.Create();
        // The PnL subscription ends at once, so only the fills reading is tested.
        accountsFake.Answers[nameof(IAccountManager.SubscribePnlAsync)] = _ => AsyncEnumerable.Empty<AccountPnlDto>();
        var journal = new TradeJournalManager(new ActiveBrokerClient(new BrokerClientSelector([ib], settings)), accounts,
            new MemoryTradeJournalRepository(), clock, log);
        var read = new TaskCompletionSource();
        // The first batch of executions is the sign that today's fills were read.
        journal.ExecutionsReceived += _ => read.TrySetResult();
        using var stop = new CancellationTokenSource();

        var recording = journal.RecordAsync(stop.Token);
        await read.Task.WaitAsync(TimeSpan.FromSeconds(10));
        // Cancelling ends the recording loop, and awaiting it lets anything it logs on the way out
        // be checked too.
        await stop.CancelAsync();
        await recording;
        await manager.DisconnectAsync();

        Assert.Empty(warnings);
    }
}
