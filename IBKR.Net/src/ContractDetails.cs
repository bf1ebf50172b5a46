/*
 * An immutable record that describes one contract. It holds the required Contract plus text fields
 * for its market, exchanges, industry and trading hours, and a map of security IDs.
 */
using System.Collections.Generic;

namespace IBKR.Net;

public sealed record ContractDetails
{
    public required Contract Contract { get; init; }

    public string MarketName { get; init; } = string.Empty;

    public double MinTick { get; init; }

    public string ValidExchanges { get; init; } = string.Empty;

    public int UnderlyingConId { get; init; }

    public string LongName { get; init; } = string.Empty;

    public string ContractMonth { get; init; } = string.Empty;

    public string Industry { get; init; } = string.Empty;

    public string Category { get; init; } = string.Empty;

    public string Subcategory { get; init; } = string.Empty;

    public string TimeZoneId { get; init; } = string.Empty;

    public string TradingHours { get; init; } = string.Empty;

    public string LiquidHours { get; init; } = string.Empty;

    /// <summary>
    /// Each instance starts with its own empty dictionary, so readers need no null check. An init
    /// can replace it with any read-only map.
    /// </summary>
    public IReadOnlyDictionary<string, string> SecurityIds { get; init; } = new Dictionary<string, string>();
}
