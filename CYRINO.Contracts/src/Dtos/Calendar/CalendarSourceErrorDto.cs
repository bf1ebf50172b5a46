using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

// Error result for one source: Status says how it failed, Message is detail.
public class CalendarSourceErrorDto
{
    public CalendarSource Source { get; set; }
    public CalendarStatus Status { get; set; }
    /// <summary>
    /// Free-text detail; Status is the field to branch on.
    /// </summary>
    public string Message { get; set; } = string.Empty;
}
