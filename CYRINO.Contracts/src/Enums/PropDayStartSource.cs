/*
 * Sources for a prop day's start value; BalanceFallback is zero.
 */
namespace CYRINO.Contracts.Enums;

public enum PropDayStartSource
{
    BalanceFallback,
    DailyGain,
    CashAtDayStart,
}
