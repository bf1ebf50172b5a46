namespace CYRINO.Contracts.Dtos.Calendar;

// One cache entry of release stats: when it was measured, the calendar text as found then, and the path stats (release instant = Moment, unless the calendar text was revised).
public class ReleaseStatsEntryDto
{
    /// <summary>
    /// Compare with Stats.Moment to tell whether the text was revised after measuring.
    /// </summary>
    public DateTimeOffset MeasuredAt { get; set; }
    public EconomicReleaseDto Release { get; set; } = new();
    public CalendarEventStatsDto Stats { get; set; } = new();
}
