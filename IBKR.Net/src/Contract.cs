/*
 * Immutable record describing an instrument; every string property defaults to empty rather than
 * null, while Strike stays null when unset.
 */
namespace IBKR.Net;

public sealed record Contract
{
    /// <summary>
    /// Defaults to zero when no initializer sets it.
    /// </summary>
    public int ConId { get; init; }
    public string Symbol { get; init; } = "";
    public string SecurityType { get; init; } = "";
    public string LastTradeDateOrContractMonth { get; init; } = "";
    public double? Strike { get; init; }
    public string Right { get; init; } = "";
    public string Multiplier { get; init; } = "";
    public string Exchange { get; init; } = "";
    public string PrimaryExchange { get; init; } = "";
    public string Currency { get; init; } = "";
    public string LocalSymbol { get; init; } = "";
    public string TradingClass { get; init; } = "";
}
