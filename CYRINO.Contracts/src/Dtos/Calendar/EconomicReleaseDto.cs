namespace CYRINO.Contracts.Dtos.Calendar;

// One economic calendar event with its actual, forecast and previous values ("Country" e.g. "US", "FR");
// Actual/Consensus/Previous hold the source's text verbatim, empty when it gave none.
public class EconomicReleaseDto
{
    public DateOnly Date { get; set; }
    /// <summary>
    /// Kept as text because the source may give a non-clock value.
    /// </summary>
    public string TimeText { get; set; } = string.Empty;
    public string Country { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    /// <summary>
    /// Kept as the source's text, so parse it before comparing numbers.
    /// </summary>
    public string Actual { get; set; } = string.Empty;
    public string Consensus { get; set; } = string.Empty;
    public string Previous { get; set; } = string.Empty;
    /// <summary>
    /// Null when the fetch time is unknown.
    /// </summary>
    public DateTimeOffset? FetchedAt { get; set; }
}
