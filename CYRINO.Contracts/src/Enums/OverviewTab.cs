/*
 * Tabs of the overview; Basic is zero and the default.
 */
namespace CYRINO.Contracts.Enums;

public enum OverviewTab
{
    Basic,
    Financials,
    News,
}
