/*
 * One footprint bar, holding bid and ask volume totals plus per-level volumes keyed by tick index.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class FootprintBarDto
{
    public DateTimeOffset Time { get; set; }
    public double TickSize { get; set; }
    public decimal BidVolume { get; set; }
    public decimal AskVolume { get; set; }
    /// <summary>
    /// Computed on each read as ask minus bid, so ask 120 and bid 80 give 40, and a negative value
    /// means more bid volume.
    /// </summary>
    public decimal Delta => AskVolume - BidVolume;
    public Dictionary<long, FootprintLevelDto> Levels { get; set; } = new Dictionary<long, FootprintLevelDto>();
}
