using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Contracts.Requests.PriceAlerts;

/// <summary>
/// Contract and Note have no default and stay null until set. Prices here are double, unlike the
/// decimal order prices.
/// </summary>
public class CreatePriceAlertRequest
{
    /// <summary>The instrument the alert watches.</summary>
    public ContractDto Contract { get; set; }

    /// <summary>The price at which the alert triggers.</summary>
    public double Price { get; set; }

    /// <summary>The contract's current last price, to decide whether the alert fires above or below it.</summary>
    public double? CurrentPrice { get; set; }

    /// <summary>Optional note shown on the alert.</summary>
    public string Note { get; set; }
}
