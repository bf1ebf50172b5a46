/*
 * Twenty-two workspace tools, Watchlist (0) to Browser (21); values follow declaration order, so
 * inserting a member renumbers the ones after it.
 */
namespace CYRINO.Contracts.Enums;

public enum WorkspaceTool
{
    Watchlist,
    Chart,
    OrderTicket,
    Orders,
    Positions,
    Executions,
    Account,
    Depth,
    News,
    Calendar,
    Messages,
    Overview,
    OptionChain,
    GammaExposure,
    Heatmap,
    FearGreed,
    AccountPerformance,
    DayTradePerformance,
    PropRules,
    Community,
    Notes,
    Browser,
}
