using CYRINO.Contracts.Dtos.Orders;

namespace CYRINO.Contracts.Requests.Orders;

/// <summary>
/// Order has no default. Each nullable field below can be left unset independently of the others.
/// </summary>
public class ModifyOrderRequest
{
    /// <summary>The open order to modify. It must come from the current connection's open orders.</summary>
    public OpenOrderDto Order { get; set; }

    /// <summary>
    /// Null leaves the quantity unset in this request.
    /// </summary>
    public decimal? Quantity { get; set; }

    public decimal? LimitPrice { get; set; }

    public decimal? StopPrice { get; set; }

    /// <summary>The smallest order size the contract allows, rounded to its multiple by the server.</summary>
    public decimal? MinVolume { get; set; }

    /// <summary>The size the contract moves order volume by, rounded to its nearest multiple by the server.</summary>
    public decimal? VolumeStep { get; set; }

    /// <summary>The largest order size the contract allows, rounded to its multiple by the server.</summary>
    public decimal? MaxVolume { get; set; }
}
