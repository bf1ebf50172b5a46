/*
 * One recorded execution, keyed by ExecId and linked to its trade and order, with the instrument,
 * side, size, price and fees it was filled at.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class FillEntity
{
    public string ExecId { get; set; } = string.Empty;
    public string TradeId { get; set; } = string.Empty;
    public long OrderId { get; set; }
    public DateTimeOffset Time { get; set; }
    public DateTimeOffset RecordedAt { get; set; }
    public string Account { get; set; } = string.Empty;
    public int ConId { get; set; }
    public BrokerKind Broker { get; set; }
    public string? InstrumentKey { get; set; }
    public string Symbol { get; set; } = string.Empty;
    public string LocalSymbol { get; set; } = string.Empty;
    public string SecurityType { get; set; } = string.Empty;
    /// <summary>
    /// Multiplier, PositionId, Commission and RealizedPnl are nullable, so a fill may lack any of
    /// them.
    /// </summary>
    public double? Multiplier { get; set; }
    public string Side { get; set; } = string.Empty;
    /// <summary>
    /// Shares is a decimal, so fractional sizes stay exact, while Price is a double.
    /// </summary>
    public decimal Shares { get; set; }
    public double Price { get; set; }
    public string Exchange { get; set; } = string.Empty;
    public string? PositionId { get; set; }
    public double? Commission { get; set; }
    public string CommissionCurrency { get; set; } = string.Empty;
    public double? RealizedPnl { get; set; }
}
