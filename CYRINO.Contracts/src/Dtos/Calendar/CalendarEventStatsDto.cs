using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Dtos.Calendar;

// Price moves around one event: percent and price range over 15 and 30 minutes, plus the 1m bars after it.
public class CalendarEventStatsDto
{
    public string Symbol { get; set; } = string.Empty;
    public double? PriorDayChangePercent { get; set; }
    public double? DayChangePercent { get; set; }
    /// <summary>
    /// The event instant the windows are measured from; null when it is unknown.
    /// </summary>
    public DateTimeOffset? Moment { get; set; }
    /// <summary>
    /// The price the 15 and 30 minute changes are taken against.
    /// </summary>
    public double? ReferencePrice { get; set; }
    public double? Change15Percent { get; set; }
    public double? Range15Percent { get; set; }
    public double? Change30Percent { get; set; }
    public double? Range30Percent { get; set; }
    public bool IsOutsideHours { get; set; }
    /// <summary>
    /// False while the 30 minute window is still open, so the figures can still change.
    /// </summary>
    public bool IsFinal { get; set; }
    /// <summary>
    /// The one-minute bars after the event, empty when none were fetched.
    /// </summary>
    public IReadOnlyList<BarDto> Path { get; set; } = [];
}
