namespace CYRINO.Contracts.Dtos.Calendar;

// Bus notification: one measured (instrument, release) stats entry was written, so a client showing its stats refetches.
public class ReleaseStatsChangedDto
{
    public string Symbol { get; set; } = string.Empty;
    /// <summary>
    /// Combined with Symbol, this pinpoints which stats entry to refetch.
    /// </summary>
    public EconomicEventKeyDto Event { get; set; } = new(String.Empty, String.Empty);
}
