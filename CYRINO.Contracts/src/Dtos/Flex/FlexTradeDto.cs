/*
 * One trade from a Flex report, with its identifiers, instrument details, side, quantity, price,
 * commission and realized P&L.
 */
namespace CYRINO.Contracts.Dtos.Flex;

public class FlexTradeDto
{
    public string Account { get; set; } = string.Empty;
    public string TradeId { get; set; } = string.Empty;
    public string ExecId { get; set; } = string.Empty;
    public int ConId { get; set; }
    public string Symbol { get; set; } = string.Empty;
    public string UnderlyingSymbol { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public string AssetCategory { get; set; } = string.Empty;
    /// <summary>
    /// Multiplier, Commission, Time, TradeDate and RealizedPnl are all nullable, so a row may lack
    /// any of them and readers must check each one.
    /// </summary>
    public double? Multiplier { get; set; }
    public string Side { get; set; } = string.Empty;
    /// <summary>
    /// Quantity is a decimal while Price is a double, so multiplying the two needs a cast.
    /// </summary>
    public decimal Quantity { get; set; }
    public double Price { get; set; }
    public double? Commission { get; set; }
    public string CommissionCurrency { get; set; } = string.Empty;
    public string Currency { get; set; } = string.Empty;
    public string Exchange { get; set; } = string.Empty;
    public DateTimeOffset? Time { get; set; }
    public DateOnly? TradeDate { get; set; }
    public double? RealizedPnl { get; set; }
}
