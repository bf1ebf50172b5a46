/*
 * Calendar date windows, from today up to this month.
 */
namespace CYRINO.Contracts.Enums;

public enum CalendarRange
{
    Today,
    ThisWeek,
    NextWeek,
    ThisMonth,
}
