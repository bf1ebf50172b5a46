/*
 * When in the trading day an event falls; Unknown is the default.
 */
namespace CYRINO.Contracts.Enums;

public enum CalendarEventTime
{
    Unknown,
    BeforeOpen,
    DuringMarket,
    AfterClose,
}
