namespace CYRINO.Contracts.Dtos.Calendar;

/// <summary>
/// One day's events plus whether the provider cut that day's list short, so a client can say
/// "showing the top 200 of 340 events" instead of silently losing 140.
/// </summary>
public class CalendarDayDto
{
    /// <summary>
    /// Events belong to this date.
    /// </summary>
    public DateOnly Date { get; set; }
    public IReadOnlyList<CalendarEventDto> Events { get; set; } = Array.Empty<CalendarEventDto>();
    /// <summary>
    /// True when the provider returned fewer events than exist for the day.
    /// </summary>
    public bool IsTruncated { get; set; }
}
