/*
 * Checks that OpenOrdersStore, while watched, loads open orders, fetches them again when the order
 * manager raises OrdersChanged, and clears them when the last watch is disposed. OrderBook is an
 * in-memory IOrderManager that starts with order 1 and implements only the open-order read and its
 * change event; Connected reports a Connected status for InteractiveBrokers. Everything runs on
 * the headless UI thread.
 */
using Avalonia.Headless;
using CYRINO.App.Stores;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Requests.Orders;
using Microsoft.Extensions.Logging.Abstractions;

namespace CYRINO.Tests.AppCore;

public class OpenOrdersStoreTests
{
    [Fact]
    public async Task The_store_refetches_when_the_order_manager_reports_a_change_and_empties_on_the_last_unwatch()
    {
        var session = HeadlessUnitTestSession.GetOrStartForAssembly(typeof(OpenOrdersStoreTests).Assembly);
        await session.Dispatch(async () =>
        {
            var orders = new OrderBook();
            var store = new OpenOrdersStore(orders, new Connected(), TimeProvider.System, NullLogger<OpenOrdersStore>.Instance);
            var changes = 0;
            store.Changed += () => changes++;

            // Watch returns a handle whose disposal ends the watch; the first load is awaited by
            // polling until one order is present.
            var watch = store.Watch();
            await Until(() => store.Orders.Count == 1);
            // Add raises OrdersChanged, which must make the store fetch again and list both orders
            // in id order.
            orders.Add(2);
            await Until(() => store.Orders.Count == 2);
            Assert.Equal([1L, 2L], store.Orders.Select(x => x.OrderId));

            // Disposing the only watch must empty Orders at once, without waiting.
            watch.Dispose();
            Assert.Empty(store.Orders);
            // Three Changed events: the first load, the reload after Add and the clear on unwatch.
            Assert.Equal(3, changes);
            return true;
        }, CancellationToken.None);
    }

    /// <summary>
    /// Polls every 25 ms up to 200 times (about 5 s), then asserts, so a timeout fails the test.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(25);
        Assert.True(condition());
    }

    private sealed class OrderBook : IOrderManager
    {
        /// <summary>
        /// Order 1 is present from the start, so the first fetch returns exactly one order.
        /// </summary>
        private readonly List<OpenOrderDto> _orders = [new() { OrderId = 1 }];

        public event Action<OrderStatusDto>? OrderFilled;
        public event Action? OrdersChanged;

        public void Add(long id)
        {
            // Add and GetOpenOrdersAsync both lock the list, so a fetch sees either the old or the
            // new contents; the event is raised after the lock is released.
            lock (_orders) _orders.Add(new() { OrderId = id });
            OrdersChanged?.Invoke();
        }

        public Task<IReadOnlyList<OpenOrderDto>> GetOpenOrdersAsync(string account, CancellationToken cancellationToken = default)
        {
            // Returns a copy, so later Adds do not change a list the store already holds.
            lock (_orders) return Task.FromResult<IReadOnlyList<OpenOrderDto>>([.. _orders]);
        }

        /// <summary>
        /// Members these tests do not exercise throw NotSupportedException, so an unexpected call
        /// fails the test.
        /// </summary>
        public CachedDto<IReadOnlyList<OpenOrderDto>> GetOpenOrdersSnapshot(string account) => throw new NotSupportedException();
        public void ValidateOrder(PlaceOrderRequest request) => throw new NotSupportedException();
        public Task<PlacedOrderDto> PlaceOrderAsync(PlaceOrderRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<PlacedOrderDto> ExitPositionAsync(PositionDto position, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task<PlacedOrderDto> ClosePositionAsync(ClosePositionRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task ModifyPositionProtectionAsync(ModifyPositionProtectionRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public string GetModifyBlockReason(OpenOrderDto order) => throw new NotSupportedException();
        public void ValidateModifyOrder(ModifyOrderRequest request) => throw new NotSupportedException();
        public Task ModifyOrderAsync(ModifyOrderRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task CancelOrderAsync(long orderId, CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }

    private sealed class Connected : IConnectionManager
    {
        /// <summary>
        /// A fixed Connected status; this class never raises StatusChanged.
        /// </summary>
        public ConnectionStatusDto Status { get; } = new() { State = ConnectionState.Connected };
        public event Action<ConnectionStatusDto>? StatusChanged;
        public BrokerKind ActiveBroker => BrokerKind.InteractiveBrokers;
        public BrokerCapabilities Capabilities => BrokerCapabilities.None;
        public ConnectRequest? GetLastConnectRequest() => null;
        public Task ConnectAsync(BrokerConnectRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task ConnectAsync(ConnectRequest request, CancellationToken cancellationToken = default) => throw new NotSupportedException();
        public Task SwitchBrokerAsync(SwitchBrokerRequest request) => throw new NotSupportedException();
        public Task DisconnectAsync() => throw new NotSupportedException();
        public Task ShutdownAsync() => throw new NotSupportedException();
        public Task CheckHealthAsync(CancellationToken cancellationToken = default) => throw new NotSupportedException();
    }
}
