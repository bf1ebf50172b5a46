namespace CYRINO.Contracts.Dtos.Calendar;

// Progress of trailing-year history fetching for one event. ReachedDay is the oldest day searched;
// IsComplete holds when obscure short-history data ends early after a detected one-month chunk miss; Error is set on a day not retried.
public class EconomicHistoryProgressDto
{
    public IReadOnlyList<EconomicReleaseDto> Releases { get; set; } = Array.Empty<EconomicReleaseDto>();
    public DateOnly FirstDay { get; set; }
    public DateOnly LastDay { get; set; }
    /// <summary>
    /// The search moves backwards, so ReachedDay walks from LastDay toward FirstDay.
    /// </summary>
    public DateOnly ReachedDay { get; set; }
    public int DaysDone { get; set; }
    public int DaysTotal { get; set; }
    /// <summary>
    /// DaysFetched counts days fetched from the source, while DaysDone also counts days already
    /// cached.
    /// </summary>
    public int DaysFetched { get; set; }
    public bool IsComplete { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Set when the search went past the usual trailing year.
    /// </summary>
    public bool IsExtended { get; set; }
}
