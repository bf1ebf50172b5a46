/*
 * Flags combining event categories; for example, Economic | Earnings is 3.
 */
namespace CYRINO.Contracts.Enums;

[Flags]
public enum CalendarEventFilter
{
    Economic = 1,
    Earnings = 2,
    Other = 4,
}
