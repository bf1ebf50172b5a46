using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Settings;

/// <summary>
/// Saved order-ticket defaults. The step sizes default to 0.5 and 1 percent, and to 0.1 and 1
/// points.
/// </summary>
public class SaveOrderTicketSettingsRequest
{
    public OrderAction DefaultSide { get; set; }

    public OrderType DefaultOrderType { get; set; }

    /// <summary>
    /// Nullable, so the ticket may have no preset quantity.
    /// </summary>
    public decimal? DefaultQuantity { get; set; }

    /// <summary>
    /// Nullable, unlike the side and order type, so no time in force need be preset.
    /// </summary>
    public TimeInForce? DefaultTimeInForce { get; set; }

    public bool DefaultInAmount { get; set; }

    public bool InstantConfirm { get; set; }

    /// <summary>The small stop/limit nudge, as a percent of the last price.</summary>
    public decimal PercentStepSmall { get; set; } = 0.5m;

    /// <summary>The large stop/limit nudge, as a percent of the last price.</summary>
    public decimal PercentStepLarge { get; set; } = 1m;

    /// <summary>The small stop/limit nudge, in price points of the contract.</summary>
    public decimal PointStepSmall { get; set; } = 0.1m;

    /// <summary>The large stop/limit nudge, in price points of the contract.</summary>
    public decimal PointStepLarge { get; set; } = 1m;
}
