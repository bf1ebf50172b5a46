/*
 * Kinds of calendar events; Economic is zero and so the default.
 */
namespace CYRINO.Contracts.Enums;

public enum CalendarEventKind
{
    Economic,
    Earnings,
    Dividend,
    Split,
    BoardMeeting,
    ShareholderMeeting,
    Conference,
    Other,
}
