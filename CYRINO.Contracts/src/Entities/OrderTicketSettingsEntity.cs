/*
 * Holds the order ticket's defaults and its step sizes: the small and large percent steps start at
 * 0.5 and 1, and the small and large point steps at 0.1 and 1.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

public class OrderTicketSettingsEntity
{
    public OrderAction DefaultSide { get; set; }
    public OrderType DefaultOrderType { get; set; }
    public decimal? DefaultQuantity { get; set; }
    public TimeInForce? DefaultTimeInForce { get; set; }
    public bool DefaultInAmount { get; set; }
    public bool InstantConfirm { get; set; }
    public decimal PercentStepSmall { get; set; } = 0.5m;
    public decimal PercentStepLarge { get; set; } = 1m;
    public decimal PointStepSmall { get; set; } = 0.1m;
    public decimal PointStepLarge { get; set; } = 1m;
}
