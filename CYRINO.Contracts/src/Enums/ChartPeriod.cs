/*
 * Chart time spans to show; Auto is zero, so an unset field reads as Auto.
 */
namespace CYRINO.Contracts.Enums;

public enum ChartPeriod
{
    Auto,
    Today,
    OneDay,
    TwoDays,
    SevenDays,
    OneMonth,
    ThreeMonths,
    SixMonths,
    OneYear,
    FiveYears,
    ThisWeek,
    ThisMonth,
    ThisYear,
}
