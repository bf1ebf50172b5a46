/*
 * Order types: market, limit, stop and stop-limit, numbered 0 to 3.
 */
namespace CYRINO.Contracts.Enums;

public enum OrderType
{
    Market,
    Limit,
    Stop,
    StopLimit,
}
