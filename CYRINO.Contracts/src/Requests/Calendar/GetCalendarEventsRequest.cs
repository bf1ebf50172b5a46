/*
 * Asks for calendar events by range and filter, with a Refresh flag that is false by default.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Calendar;

public class GetCalendarEventsRequest
{
    public CalendarRange Range { get; set; }

    public CalendarEventFilter Filter { get; set; }

    public bool Refresh { get; set; }
}
