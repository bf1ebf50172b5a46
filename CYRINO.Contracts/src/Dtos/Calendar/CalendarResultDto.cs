using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

// Result of a calendar fetch: days in [Start, End] (IsCached = refreshed on reload; Message set only when not Success).
public class CalendarResultDto
{
    public CalendarStatus Status { get; set; }
    public DateOnly Start { get; set; }
    public DateOnly End { get; set; }
    public string? Message { get; set; }
    public DateTimeOffset FetchedAt { get; set; }
    /// <summary>
    /// True when the days came from the cache; a reload refreshes them.
    /// </summary>
    public bool IsCached { get; set; }
    public IReadOnlyList<CalendarDayDto> Days { get; set; } = [];
    public IReadOnlyList<CalendarSource> Sources { get; set; } = [];
    /// <summary>
    /// One entry for each source that failed, so a partial result can still show what came back.
    /// </summary>
    public IReadOnlyList<CalendarSourceErrorDto> SourceErrors { get; set; } = [];
}
