using System.Collections.Generic;

namespace IBKR.Net;

/// <summary>
/// An option-chain definition: the expirations and strikes an exchange offers for an underlying
/// (<c>reqSecDefOptParams</c>).
/// </summary>
/// <param name="Exchange">The exchange offering the chain.</param>
/// <param name="UnderlyingConId">The underlying contract id.</param>
/// <param name="TradingClass">The trading class.</param>
/// <param name="Multiplier">The option multiplier.</param>
/// <param name="Expirations">The expiration dates (YYYYMMDD).</param>
/// <param name="Strikes">The strikes.</param>
public sealed record OptionChainParameters(
    string Exchange,
    int UnderlyingConId,
    string TradingClass,
    string Multiplier,
    IReadOnlyList<string> Expirations,
    IReadOnlyList<double> Strikes);
