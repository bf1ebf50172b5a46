/*
 * One price row of a footprint, with bid and ask volume, imbalance flags and a POC flag.
 */
namespace CYRINO.Contracts.Dtos.Charts;

public class FootprintRowDto
{
    public double Price { get; set; }
    public double HighPrice { get; set; }
    public decimal BidVolume { get; set; }
    public decimal AskVolume { get; set; }
    /// <summary>
    /// Recomputed on each read as bid plus ask, so 30 and 45 give 75.
    /// </summary>
    public decimal Volume => BidVolume + AskVolume;
    public bool IsBidImbalance { get; set; }
    public bool IsAskImbalance { get; set; }
    public bool IsPoc { get; set; }
}
