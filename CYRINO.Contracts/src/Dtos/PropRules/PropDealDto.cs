/*
 * One deal used for prop rule checks, with a decimal net amount and whether it opened its
 * position.
 */
namespace CYRINO.Contracts.Dtos.PropRules;

public class PropDealDto
{
    public string Id { get; set; } = string.Empty;
    public DateTimeOffset Time { get; set; }
    public string Symbol { get; set; } = string.Empty;
    public string PositionId { get; set; } = string.Empty;
    public decimal NetAmount { get; set; }
    public bool IsOpening { get; set; }
}
