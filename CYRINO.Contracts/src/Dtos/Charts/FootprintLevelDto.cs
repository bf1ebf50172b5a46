/*
 * Bid and ask volume at one price level, identified by its tick index.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class FootprintLevelDto
{
    public long TickIndex { get; set; }
    public decimal BidVolume { get; set; }
    public decimal AskVolume { get; set; }
}
