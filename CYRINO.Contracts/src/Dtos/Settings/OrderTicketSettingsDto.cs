using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Settings;

/// <summary>
/// User preferences for the Orders widget. An empty value means the ticket
/// falls back to its built-in defaults.
/// </summary>
public class OrderTicketSettingsDto
{
    /// <summary>
    /// Non-nullable, so an unset value falls to the enum's first member, not to a built-in default.
    /// </summary>
    public OrderAction DefaultSide { get; set; }
    public OrderType DefaultOrderType { get; set; }
    /// <summary>
    /// Quantity and time in force are nullable; null lets the ticket use its built-in default.
    /// </summary>
    public decimal? DefaultQuantity { get; set; }
    public TimeInForce? DefaultTimeInForce { get; set; }

    /// <summary>True to default the amount mode to Amount, false for Quantity.</summary>
    public bool DefaultInAmount { get; set; }

    /// <summary>True to submit on a single click of the side button; false to confirm first.</summary>
    public bool InstantConfirm { get; set; }

    /// <summary>Increments (percent) for the +/- steppers.</summary>
    public decimal PercentStepSmall { get; set; } = 0.5m;
    /// <summary>
    /// The large step defaults to twice the small one (0.5% and 1%).
    /// </summary>
    public decimal PercentStepLarge { get; set; } = 1m;

    /// <summary>Increments (price units) for the +/- steppers.</summary>
    public decimal PointStepSmall { get; set; } = 0.1m;
    /// <summary>
    /// The large step defaults to ten times the small one (0.1 and 1 price units).
    /// </summary>
    public decimal PointStepLarge { get; set; } = 1m;
}
