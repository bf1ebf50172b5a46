namespace CYRINO.Contracts.Dtos.Calendar;

// What one automatic day-by-day history top-up round found and fetched.
public class EconomicPrefillResultDto
{
    /// <summary>
    /// When disabled, nothing was attempted and the counts stay zero.
    /// </summary>
    public bool IsDisabled { get; set; }
    // Footprint days to top up across every known event, one transient day per event.
    public int DaysMissing { get; set; }
    /// <summary>
    /// Can be below DaysMissing when days gave way to a later round.
    /// </summary>
    public int DaysFetched { get; set; }
    // Days past the issuer budget this round, fetched by a later one.
    public int GaveWay { get; set; }
    public string? Error { get; set; }
}
