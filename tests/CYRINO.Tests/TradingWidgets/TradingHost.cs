using Avalonia.Headless;
using CYRINO.App.Stores;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Domain.Brokers;
using CYRINO.Domain.Managers;
using CYRINO.Ibkr;
using CYRINO.Tests.Domain;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

/// <summary>The managers and stores a trading widget is built with, connected to the IB stand-in.</summary>
public sealed class TradingHost
{
    public MemorySettingsRepository Settings { get; } = new();
    public ConnectionManager Connection { get; }
    public ActiveBrokerClient Broker { get; }
    public IbkrApiClient Ib { get; } = new(NullLogger<IbkrApiClient>.Instance);
    public CacheManager Cache { get; }
    public ContractManager Contracts { get; }
    public MarketDataManager MarketData { get; }
    public MessageLogManager Messages { get; } = new(NullLogger<MessageLogManager>.Instance);
    public SettingsManager SettingsManager { get; }
    public ChartManager Charts { get; }
    public LinkGroupStore Links { get; } = new(NullLogger<LinkGroupStore>.Instance);
    public AccountStore Accounts { get; private set; } = null!;
    public DisplayTimeStore DisplayTime { get; }

    private TradingHost()
    {
        DomainHost.UseValidators();
        var selector = new BrokerClientSelector([Ib], Settings);
        Broker = new ActiveBrokerClient(selector);
        Connection = new ConnectionManager(selector, null!, Settings, TimeProvider.System, NullLogger<ConnectionManager>.Instance);
        SettingsManager = new SettingsManager(Settings, Ib, NullLogger<SettingsManager>.Instance);
        Cache = new CacheManager(Fake<ICacheRepository>.Create().Object, SettingsManager, TimeProvider.System, NullLogger<CacheManager>.Instance);
        Contracts = new ContractManager(Broker, Settings, Cache, NullLogger<ContractManager>.Instance);
        MarketData = new MarketDataManager(Broker, TimeProvider.System, NullLogger<MarketDataManager>.Instance);
        Charts = new ChartManager(Broker, Cache, MarketData, TimeProvider.System, NullLogger<ChartManager>.Instance);
        DisplayTime = new DisplayTimeStore(SettingsManager, TimeProvider.System);
    }

    /// <summary>Connects off the UI thread, then runs the test on the Avalonia UI thread (the view models post to it).</summary>
    public static async Task RunAsync(int port, Func<TradingHost, Task> test)
    {
        var host = new TradingHost();
        await host.Connection.ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = port, ClientId = 7 });
        try
        {
            await HeadlessUnitTestSession.GetOrStartForAssembly(typeof(TradingHost).Assembly).Dispatch(async () =>
            {
                host.Accounts = new AccountStore(host.Connection, host.SettingsManager);
                await test(host);
                return true;
            }, CancellationToken.None);
        }
        finally
        {
            await host.Connection.DisconnectAsync();
        }
    }

    /// <summary>Lets the UI thread run (timers, posted work) until the condition holds or 20 s pass.</summary>
    public static async Task WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(100);
        Assert.True(condition());
    }
}
