using System.Text.RegularExpressions;

namespace CYRINO.Core.Contracts;

/// <summary>
/// Pattern for stock tickers quoted together with their exchange,
/// e.g. "NYSE: ABC", "NASDAQ GS: XYZ" or "Cboe BZX: ABC.B".
/// The ticker symbol is captured in the "ticker" group.
/// </summary>
public static partial class StockTickerPatterns
{
    /// <summary>
    /// Longer exchange names come before NYSE so "NYSE Arca: X" keeps its full name. "ABC.B" is one
    /// match, while a lowercase symbol fails.
    /// </summary>
    [GeneratedRegex(
        @"\b(?:NYSE American|NYSE Arca|NYSE MKT|NYSE|NASDAQ(?:\s?(?:GS|GM|CM))?|Nasdaq(?:\s?(?:GS|GM|CM))?|AMEX|Cboe BZX|CBOE)\s*:\s*(?<ticker>[A-Z]{1,5}(?:[.\-][A-Z]{1,2})?)\b")]
    public static partial Regex ExchangeTickerPattern();
}
