/*
 * How charts get live updates; Auto is zero and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartLiveUpdateMode
{
    Auto,
    Quotes,
    QuotesThrottled,
    TickByTick,
    TickByTickThrottled,
}
