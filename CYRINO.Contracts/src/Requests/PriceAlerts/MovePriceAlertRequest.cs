namespace CYRINO.Contracts.Requests.PriceAlerts;

/// <summary>
/// Id defaults to empty rather than null. CurrentPrice is optional, as on creation.
/// </summary>
public class MovePriceAlertRequest
{
    /// <summary>The saved price alert's id.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>The new price the alert triggers at.</summary>
    public double Price { get; set; }

    /// <summary>The contract's current last price, to decide whether the alert fires above or below it.</summary>
    public double? CurrentPrice { get; set; }
}
