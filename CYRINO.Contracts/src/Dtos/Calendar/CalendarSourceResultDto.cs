/*
 * Bundles a status with events, truncated days, an optional fetch time, a message and a warning;
 * the Failure factory builds an error result.
 */
namespace CYRINO.Contracts.Dtos.Calendar;

// What a plug-in returns from a calendar range query.
public class CalendarSourceResultDto
{
    public CYRINO.Contracts.Enums.CalendarStatus Status { get; set; }
    public IReadOnlyList<CalendarEventDto> Events { get; set; } = [];
    public IReadOnlySet<DateOnly> TruncatedDays { get; set; } = new HashSet<DateOnly>();
    public DateTimeOffset? FetchedAt { get; set; }
    public string? Message { get; set; }
    public string? Warning { get; set; }

    /// <summary>
    /// Leaves events and truncated days empty and FetchedAt null.
    /// </summary>
    public static CalendarSourceResultDto Failure(CYRINO.Contracts.Enums.CalendarStatus status, string message) => new()
    {
        Status = status,
        Message = message
    };
}
