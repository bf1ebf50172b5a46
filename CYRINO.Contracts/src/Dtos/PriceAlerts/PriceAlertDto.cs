using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.PriceAlerts;

/// <summary>
/// A client-local price alert on one contract. One-shot: once the last trade crosses
/// <see cref="Price"/>, <see cref="TriggeredAt"/> stamps and the alert never re-fires.
/// Alerts fire only while the app is running with market-data subscriptions active.
/// </summary>
public class PriceAlertDto
{
    /// <summary>Stable id assigned locally; primary key in storage.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>The instrument the alert watches.</summary>
    public ContractDto Contract { get; set; } = new();

    /// <summary>The level, in the contract's price scale.</summary>
    public double Price { get; set; }

    /// <summary>Cross direction to fire on.</summary>
    public PriceAlertCondition Condition { get; set; }

    /// <summary>Optional free text shown with the notification, e.g. "stop run".</summary>
    public string? Note { get; set; }

    /// <summary>When the alert was set.</summary>
    public DateTimeOffset CreatedAt { get; set; }

    /// <summary>Stamped the moment it fires; null while still armed.</summary>
    public DateTimeOffset? TriggeredAt { get; set; }

    /// <summary>The price the cross fired on; null while armed.</summary>
    public double? TriggerPrice { get; set; }

    /// <summary>
    /// Derived from TriggeredAt, so clearing TriggeredAt re-arms the alert.
    /// </summary>
    public bool IsTriggered => TriggeredAt is not null;
}
