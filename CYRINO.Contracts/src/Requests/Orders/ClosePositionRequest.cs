using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Contracts.Requests.Orders;

/// <summary>
/// Position has no default and is null until set. A null Quantity closes the whole position.
/// </summary>
public class ClosePositionRequest
{
    /// <summary>The position to close. It must come from the current connection's positions.</summary>
    public PositionDto Position { get; set; }

    /// <summary>When set, close only this quantity, otherwise the whole position.</summary>
    public decimal? Quantity { get; set; }
}
