using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Charts;

/// <summary>
/// One trade print with the side it traded on.
/// </summary>
public class FootprintTradeDto
{
    public DateTimeOffset Time { get; set; }
    //in dollars (IB reports tick prices as doubles)
    public double Price { get; set; }
    /// <summary>
    /// Decimal so fractional sizes keep their exact value.
    /// </summary>
    public decimal Size { get; set; }
    public FootprintSide Side { get; set; }
    //true when the side came from the previous-print tick rule rather than a known quote (last-print history, Unknown bars)
    public bool ByTickRule { get; set; }
}
