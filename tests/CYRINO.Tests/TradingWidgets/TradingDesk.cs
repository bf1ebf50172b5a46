/*
 * Wires the managers and stores the trading widgets receive to one IB API client connected to the
 * gateway fixture, so tests can build view models from real services. ConnectAsync connects first
 * and only then builds the settings, cache, market data, contract, chart, order and account
 * objects. These all share one in-memory settings repository and one ActiveBrokerClient.
 * PlaceAsync, OnUiThread and Until are the helpers tests use to trade, to run on the UI dispatcher
 * and to wait for view model updates.
 */
using Avalonia.Headless;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Requests.Orders;
using CYRINO.Domain.Brokers;
using CYRINO.Domain.Managers;
using CYRINO.Ibkr;
using CYRINO.Tests.Domain;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.TradingWidgets;

/// <summary>The managers and stores the trading widgets get in the program, connected to the IB stand-in.</summary>
public sealed class TradingDesk
{
    public required ConnectionManager Connection { get; init; }
    public required OrderManager Orders { get; init; }
    public required IBrokerClient Broker { get; init; }
    public required ISnapshotCacheManager Snapshots { get; init; }
    public required ICacheManager Cache { get; init; }
    public required MessageLogManager Messages { get; init; }
    public required AccountStore Accounts { get; init; }
    public required DisplayTimeStore DisplayTime { get; init; }
    public required IbkrApiClient Ib { get; init; }
    public required MemorySettingsRepository Settings { get; init; }
    public required SettingsManager SettingsManager { get; init; }
    public required ContractManager Contracts { get; init; }
    public required MarketDataManager MarketData { get; init; }
    public required ChartManager Charts { get; init; }
    public LinkGroupStore Links { get; } = new(NullLogger<LinkGroupStore>.Instance);
    public OrderTicketNavigator Navigator { get; } = new();

    /// <summary>
    /// The connection is opened before the settings manager and account store are built, so both
    /// are created against a live session.
    /// </summary>
    public static async Task<TradingDesk> ConnectAsync(int port, int clientId)
    {
        DomainHost.UseValidators();
        var ib = new IbkrApiClient(NullLogger<IbkrApiClient>.Instance);
        var repository = new MemorySettingsRepository();
        // The selector is given the single IB client and the settings repository.
        // ActiveBrokerClient wraps the selector, and every manager built below reaches the broker
        // through it.
        var selector = new BrokerClientSelector([ib], repository);
        var broker = new ActiveBrokerClient(selector);
        // The cTrader login manager is a bare fake, since this connection goes to IB on the
        // loopback gateway port.
        var connection = new ConnectionManager(selector, Fake<ICtraderLoginManager>.Create().Object,
            repository, TimeProvider.System, NullLogger<ConnectionManager>.Instance);
        await connection.ConnectAsync(new ConnectRequest { Host = "127.0.0.1", Port = port, ClientId = clientId });
        var settings = new SettingsManager(repository, ib, NullLogger<SettingsManager>.Instance);
        // The cache repository is a bare fake with no answers configured.
        var cache = new CacheManager(Fake<ICacheRepository>.Create().Object, settings, TimeProvider.System, NullLogger<CacheManager>.Instance);
        var marketData = new MarketDataManager(broker, TimeProvider.System, NullLogger<MarketDataManager>.Instance);
        return new TradingDesk
        {
            Ib = ib,
            Settings = repository,
            SettingsManager = settings,
            Contracts = new ContractManager(broker, repository, cache, NullLogger<ContractManager>.Instance),
            MarketData = marketData,
            Charts = new ChartManager(broker, cache, marketData, TimeProvider.System, NullLogger<ChartManager>.Instance),
            Connection = connection,
            Broker = broker,
            Cache = cache,
            Snapshots = new SnapshotCacheManager(cache, TimeProvider.System, NullLogger<SnapshotCacheManager>.Instance),
            Orders = new OrderManager(broker, cache, NullLogger<OrderManager>.Instance),
            Messages = new MessageLogManager(NullLogger<MessageLogManager>.Instance),
            Accounts = new AccountStore(connection, settings),
            DisplayTime = new DisplayTimeStore(settings, TimeProvider.System),
        };
    }

    /// <summary>Places an order for 10 AAPL from the selected account and follows its statuses, as the ticket does.</summary>
    public async Task<long> PlaceAsync(OrderAction action, OrderType type = OrderType.Market, decimal? limit = null)
    {
        // Assert.Single fails the calling test if the search for AAPL stock on SMART in USD
        // returns no contract or more than one.
        var contract = Assert.Single(await Broker.SearchContractsAsync(new ContractDto { Symbol = "AAPL", SecurityType = "STK", Exchange = "SMART", Currency = "USD" })).Contract;
        var placed = await Orders.PlaceOrderAsync(new PlaceOrderRequest
        {
            Contract = contract, Account = Accounts.SelectedAccount!, Action = action, OrderType = type, Quantity = 10, LimitPrice = limit, TimeInForce = TimeInForce.Day,
        });
        // The status stream is drained on a thread-pool task that is never awaited, and every
        // status is discarded. The order is therefore still followed after PlaceAsync returns.
        _ = Task.Run(async () => { await foreach (var _ in placed.Statuses) { } });
        return placed.OrderId;
    }

    /// <summary>Runs a test body on the headless UI thread, where the view models post their work.</summary>
    public static Task OnUiThread(Func<Task> body) =>
        HeadlessUnitTestSession.GetOrStartForAssembly(typeof(TradingDesk).Assembly).Dispatch(async () => { await body(); return true; }, CancellationToken.None);

    /// <summary>
    /// Polls the condition up to 200 times with 50 ms waits, about 10 seconds in all. It then
    /// asserts the condition once more, so a timeout fails as an assertion instead of passing
    /// silently. A condition already true returns with no delay.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(50);
        Assert.True(condition());
    }
}
