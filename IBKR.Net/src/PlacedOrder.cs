/*
 * Pairs an order id with an asynchronous stream of its status snapshots.
 */
using System.Collections.Generic;

namespace IBKR.Net;

public sealed record PlacedOrder(int OrderId, IAsyncEnumerable<OrderStatus> Statuses) { }
