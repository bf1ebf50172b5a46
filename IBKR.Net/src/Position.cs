/*
 * Immutable record pairing an account and contract with a quantity and average cost.
 */
namespace IBKR.Net;

public sealed record Position(string Account, Contract Contract, decimal Quantity, double AverageCost);
