namespace CYRINO.Contracts.Dtos.Calendar;

// One earnings result. Which fields are set depends on the source and whether the report happened yet (Source: "SEC", "Yahoo").
public class EarningsResultDto
{
    public string Symbol { get; set; } = string.Empty;
    public DateOnly Date { get; set; }
    public decimal? EpsActual { get; set; }
    public decimal? EpsSurprisePercent { get; set; }
    /// <summary>
    /// Tells which source filled the row, since each sets different fields.
    /// </summary>
    public string Source { get; set; } = string.Empty;
    public DateTimeOffset? ReportedAt { get; set; }
    /// <summary>
    /// Set only for rows that come from a filing.
    /// </summary>
    public string? FilingUrl { get; set; }
    public bool HasFigures => EpsActual != null;
}
