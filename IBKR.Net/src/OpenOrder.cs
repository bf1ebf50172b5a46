/*
 * Immutable record bundling an order's ids, contract, order details and fill amounts.
 */
namespace IBKR.Net;

public sealed record OpenOrder(int OrderId, int ClientId, long PermId, Contract Contract, Order Order, string Status, decimal Filled, decimal Remaining) { }
