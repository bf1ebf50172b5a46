using CYRINO.Contracts.Enums;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// The instrument search over the light symbol list.
/// </summary>
internal static class CtraderSearch
{
    /// <summary>
    /// The ids of the symbols matching the query: exact names first, then prefixes,
    /// substrings and descriptions, capped at max; ordered on the symbols' sorting number, then name.
    /// </summary>
    public static IReadOnlyList<long> Find(
        IEnumerable<ProtoOALightSymbol> symbols,
        CYRINO.Contracts.Dtos.Contracts.InstrumentSearchDto query,
        Func<ProtoOALightSymbol, AssetClass> getAssetClass,
        int max)
    {
        // Both the query and symbol names go through the same normalisation, so name ranks compare
        // like with like. A query that normalises to nothing returns no ids instead of matching
        // every symbol.
        var text = CtraderSymbols.Normalize(query.Text);
        if (text.Length == 0)
        {
            return [];
        }

        // The description match keeps the query's own wording; the normalised text would drop its separators.
        var plain = query.Text.Trim();

        var result = new List<long>();
        // The asset-class filter runs before ranking. Symbols with no sorting number go after all
        // numbered ones of the same rank, and ties end on a case-insensitive name.
        result.AddRange(symbols
            .Where(x => CtraderSymbols.Matches(getAssetClass(x), query.AssetClass))
            .Select(x => (Symbol: x, Rank: GetRank(x, text, plain)))
            .Where(x => x.Rank >= 0)
            .OrderBy(x => x.Rank)
            .ThenBy(x => x.Symbol.HasSortingNumber ? x.Symbol.SortingNumber : double.MaxValue)
            .ThenBy(x => x.Symbol.SymbolName, StringComparer.OrdinalIgnoreCase)
            .Take(max)
            .Select(x => x.Symbol.SymbolId));
        return result;
    }

    /// <summary>An exact name outranks a prefix, a substring and a description-only hit, which is ranked last; -1 keeps none.</summary>
    private static int GetRank(ProtoOALightSymbol symbol, string text, string plain)
    {
        var name = CtraderSymbols.Normalize(symbol.SymbolName);
        // Only the first matching tier counts, so each symbol appears once at its best rank.
        if (name == text)
        {
            return 0;
        }

        if (name.StartsWith(text, StringComparison.Ordinal))
        {
            return 1;
        }

        if (name.Contains(text, StringComparison.Ordinal))
        {
            return 2;
        }

        // Descriptions match the trimmed raw text case-insensitively and are only checked when no
        // name tier matched.
        return symbol.HasDescription && symbol.Description.Contains(plain, StringComparison.OrdinalIgnoreCase)
            ? 3
            : -1;
    }
}
