using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Contracts.Requests.Orders;

/// <summary>
/// Stop and target are nullable, so either can be sent without the other.
/// </summary>
public class ModifyPositionProtectionRequest
{
    /// <summary>The position whose stop and target are modified.</summary>
    public PositionDto Position { get; set; }

    public decimal? StopLoss { get; set; }

    public decimal? TakeProfit { get; set; }
}
