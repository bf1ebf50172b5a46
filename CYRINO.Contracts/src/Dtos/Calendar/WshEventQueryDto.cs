namespace CYRINO.Contracts.Dtos.Calendar;

// Query shape for reading WSH calendar data from the helper-owned Lean/Data web cache.
public class WshEventQueryDto
{
    public DateOnly StartDate { get; set; }
    public DateOnly EndDate { get; set; }
    /// <summary>
    /// Caps the number of events returned across the whole date range.
    /// </summary>
    public int TotalLimit { get; set; }
    /// <summary>
    /// Passed to the helper as given.
    /// </summary>
    public string Filter { get; set; } = string.Empty;
}
