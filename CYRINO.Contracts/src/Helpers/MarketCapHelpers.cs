/*
 * Estimates market capitalisation by choosing a share count from filed share facts and multiplying
 * it by a quote's display price. Every pick first passes the facts through Usable, which keeps
 * positive values from allowed forms whose period end is recent enough. The pick methods then
 * prefer the latest period end and, on ties, the latest filing. IsFresh decides whether a cached
 * share-count lookup can be reused or must be fetched again.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.Helpers;

public static class MarketCapHelpers
{
    public static bool IsEligible(ContractDto contract) =>
        contract.SecurityType == "STK" && contract.Currency == "USD" && !string.IsNullOrWhiteSpace(contract.Symbol);

    /// <summary>
    /// Example: " brk.b " is trimmed and upper-cased to "BRK.B", then both spaces and dots become
    /// dashes, giving "BRK-B".
    /// </summary>
    public static string GetSecTicker(string symbol) => symbol.Trim().ToUpperInvariant().Replace(' ', '-').Replace('.', '-');

    public static SharesOutstandingDto? PickSharesOutstanding(IEnumerable<SecFactDto> facts, DateOnly today) =>
        ToDto(Usable(facts, today).Where(x => x.Start is null).OrderByDescending(x => x.End).ThenByDescending(x => x.Filed).FirstOrDefault());

    public static SharesOutstandingDto? PickWeightedAverageShares(IEnumerable<SecFactDto> facts, DateOnly today) =>
        ToDto(Usable(facts, today)
            .Where(x => x.Start != null && x.Concept is "WeightedAverageNumberOfSharesOutstandingBasic" or "WeightedAverageNumberOfDilutedSharesOutstanding")
            .OrderByDescending(x => x.End)
            .ThenBy(x => x.Concept == "WeightedAverageNumberOfSharesOutstandingBasic" ? 0 : 1)
            .ThenByDescending(x => x.Start)
            .ThenByDescending(x => x.Filed)
            .FirstOrDefault());

    // A filing reports either one total or per-class numbers. Without a total, the latest per-class
    // numbers are summed, weighted by the known class ratios of the ticker.
    public static SharesOutstandingDto? PickFilingShares(IEnumerable<SecFactDto> facts, string secTicker, DateOnly today)
    {
        List<SecFactDto> rows = [.. Usable(facts, today).Where(x => x.Start is null)];
        if (rows.Count == 0) return null;

        DateOnly end = rows.Max(x => x.End);
        // Only the newest filing for the latest period end is used, so an earlier filing for that
        // end is ignored.
        DateOnly filed = rows.Where(x => x.End == end).Max(x => x.Filed);
        List<SecFactDto> latest = [.. rows.Where(x => x.End == end && x.Filed == filed)];

        // A fact without a share class is taken as the whole-company total and used as is.
        var total = latest.FirstOrDefault(x => x.ShareClass == null);
        if (total != null) return ToDto(total);

        var ratios = SecConstants.ShareClassRatios.GetValueOrDefault(secTicker);
        // Each class uses its largest value and a ratio of 1 when none is known; e.g. class A 100
        // plus class B 50 at ratio 0.5 gives 125.
        var sum = latest.GroupBy(x => x.ShareClass!).Sum(x => x.Max(f => f.Value) * (ratios != null && ratios.TryGetValue(x.Key, out var ratio) ? ratio : 1m));
        return new() { Shares = (long)Math.Round(sum), AsOf = end };
    }

    private static IEnumerable<SecFactDto> Usable(IEnumerable<SecFactDto> facts, DateOnly today)
    {
        // The cast drops any fractional day of MaxFactAge before the cutoff is computed.
        var oldest = today.AddDays(-(int)SecConstants.MaxFactAge.TotalDays);
        return facts.Where(x => x.Value >= 1m && x.End >= oldest && SecConstants.SharesOutstandingForms.Contains(x.Form));
    }

    /// <summary>
    /// The cast to long truncates any fractional share value.
    /// </summary>
    private static SharesOutstandingDto? ToDto(SecFactDto? fact) => fact == null ? null : new() { Shares = (long)fact.Value, AsOf = fact.End };

    /// <summary>
    /// An entry that found no shares is fresh only when its LookupVersion is at least 1, so
    /// version-0 misses are always refetched.
    /// </summary>
    public static bool IsFresh(SharesOutstandingEntity entry, DateTimeOffset now) => entry.Shares.HasValue
        ? now - entry.FetchedAt < SecConstants.SharesOutstandingTtl
        : entry.LookupVersion >= 1 && now - entry.FetchedAt < SecConstants.SharesNotFoundTtl;

    /// <summary>
    /// Returns null when shares or the quote are missing or the display price is not positive; e.g.
    /// 1,000 shares at 12.5 give 12,500.
    /// </summary>
    public static double? Compute(long? shares, QuoteDto? quote) =>
        shares.HasValue && quote != null && TickTypeHelpers.GetDisplayPrice(quote) is > 0 and var price
            ? shares.Value * price
            : null;
}
