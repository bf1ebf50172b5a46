/*
 * Holds one reporting period's dates, fiscal year and optional quarter, its values keyed by item,
 * and the set of items marked as derived.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Fundamentals;

public class FinancialPeriodDto
{
    public DateOnly Start { get; set; }
    public DateOnly End { get; set; }
    public int FiscalYear { get; set; }
    public int? FiscalQuarter { get; set; }
    public Dictionary<FinancialItem, decimal> Values { get; set; } = new();
    public HashSet<FinancialItem> Derived { get; set; } = new();

    /// <summary>
    /// Returns null when the item has no entry, so a missing value stays distinct from a stored
    /// zero.
    /// </summary>
    public decimal? Get(FinancialItem item) => Values.TryGetValue(item, out var value) ? value : null;
}
