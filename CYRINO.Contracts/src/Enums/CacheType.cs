/*
 * The kinds of cached data, one value per cache.
 */
namespace CYRINO.Contracts.Enums;

public enum CacheType
{
    ChartBars,
    Contracts,
    OptionChains,
    Executions,
    Snapshots,
    EconomicCalendar,
    CalendarEvents,
    ReleaseStats,
}
