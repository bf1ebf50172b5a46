/*
 * Bundles a status, an optional entity name, annual and quarterly period lists, and a
 * trailing-twelve-month value map. Both lists start empty rather than null.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Fundamentals;

public class FinancialsDto
{
    public FinancialsStatus Status { get; set; }
    public string? EntityName { get; set; }
    public IReadOnlyList<FinancialPeriodDto> Annual { get; set; } = Array.Empty<FinancialPeriodDto>();
    public IReadOnlyList<FinancialPeriodDto> Quarterly { get; set; } = Array.Empty<FinancialPeriodDto>();
    public Dictionary<FinancialItem, decimal> TrailingTwelveMonths { get; set; } = new();
}
