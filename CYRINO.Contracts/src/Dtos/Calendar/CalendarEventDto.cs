using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Calendar;

/// <summary>
/// One event on the tool's own calendar. A union by Kind: Earnings fills the EPS/session fields,
/// Economic fills the impact and the actual/consensus/previous values.
/// </summary>
public class CalendarEventDto
{
    /// <summary>
    /// Kind decides which of the fields below are filled.
    /// </summary>
    public DateOnly Date { get; set; }
    public CalendarEventKind Kind { get; set; }
    public int ConId { get; set; }
    public string TypeTag { get; set; } = string.Empty;
    public string TypeName { get; set; } = string.Empty;
    public string Symbol { get; set; } = string.Empty;
    public string Company { get; set; } = string.Empty;
    /// <summary>
    /// Fully qualified to avoid clashing with another CalendarEventTime name.
    /// </summary>
    public CYRINO.Contracts.Enums.CalendarEventTime Time { get; set; }
    /// <summary>
    /// Display text for the time, shown as given.
    /// </summary>
    public string TimeText { get; set; } = string.Empty;
    /// <summary>
    /// Earnings-only values; null when not reported.
    /// </summary>
    public decimal? EpsEstimate { get; set; }
    public decimal? EpsActual { get; set; }
    public decimal? EpsSurprisePercent { get; set; }
    public string Detail { get; set; } = string.Empty;
    /// <summary>
    /// Economic values kept as provider text, so units and suffixes pass through unparsed.
    /// </summary>
    public string Actual { get; set; } = string.Empty;
    public string Consensus { get; set; } = string.Empty;
    public string Previous { get; set; } = string.Empty;
    /// <summary>
    /// Null when unknown.
    /// </summary>
    public double? MarketCap { get; set; }
    public decimal? PriceChangePercent { get; set; }
    public CalendarSource Source { get; set; }
    /// <summary>
    /// Meaningful only for Economic events.
    /// </summary>
    public EconomicImpact Impact { get; set; }
}
