namespace CYRINO.Contracts.Dtos.Positions;

/// <summary>
/// Broker-reported profit and loss for one position. Decimal <c>Position</c> keeps
/// fractional positions lossless; the optional P&amp;L fields
/// are absent when the gateway has not delivered a figure yet.
/// </summary>
public class PositionPnlDto
{
    /// <summary>
    /// Signed size; negative values are short.
    /// </summary>
    public decimal Position { get; set; }
    /// <summary>
    /// P&amp;L fields are nullable so a missing figure stays distinct from a real zero.
    /// </summary>
    public double? DailyPnl { get; set; }
    public double? UnrealizedPnl { get; set; }
    public double? RealizedPnl { get; set; }
    public double? MarketValue { get; set; }
}
