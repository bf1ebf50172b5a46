/*
 * Bar lengths for a chart, ordered from five seconds up to one month; FiveSeconds is zero, the
 * value of an unset field.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartTimeframe
{
    FiveSeconds,
    FifteenSeconds,
    ThirtySeconds,
    OneMinute,
    TwoMinutes,
    ThreeMinutes,
    FiveMinutes,
    TenMinutes,
    FifteenMinutes,
    ThirtyMinutes,
    OneHour,
    TwoHours,
    FourHours,
    OneDay,
    OneWeek,
    OneMonth,
}
