using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

// What a calendar range query fetches, filtered by a calendar event filter.
public class CalendarSourceQueryDto
{
    /// <summary>
    /// Only these days are fetched, which need not form a contiguous range.
    /// </summary>
    public IReadOnlyList<DateOnly> Days { get; set; } = [];
    public CalendarEventFilter Filter { get; set; }
    /// <summary>
    /// Refresh bypasses cached data for these days.
    /// </summary>
    public bool Refresh { get; set; }
}
