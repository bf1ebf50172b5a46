using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

// One event type a calendar feed offers: its request tag and what kind of event it is.
public class CalendarEventTypeDto
{
    public string Tag { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public CalendarEventKind Kind { get; set; }
}
