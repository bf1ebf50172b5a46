namespace CYRINO.Contracts.Dtos.Calendar;

// Progress of the one-day economic releases cache refresh (the table is prepared ahead by
// fetching whole-year releases chunks, one per history season): the next day to fetch,
// or IsComplete; Error explains why the cache knows only part of the day.
public class EconomicReleasesProgressDto
{
    public IReadOnlyList<EconomicReleaseDto> Releases { get; set; } = Array.Empty<EconomicReleaseDto>();
    /// <summary>
    /// Null once IsComplete holds and no day remains to fetch.
    /// </summary>
    public DateOnly? ReachedDay { get; set; }
    public bool IsComplete { get; set; }
    /// <summary>
    /// Set when the cache holds only part of the day.
    /// </summary>
    public string? Error { get; set; }
}
