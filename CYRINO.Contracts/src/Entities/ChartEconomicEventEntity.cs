namespace CYRINO.Contracts.Entities;

/// <summary>
/// A user's shown/hidden choice for one economic event on charts, stored only where it differs
/// from the default.
/// </summary>
public class ChartEconomicEventEntity
{
    public string Country { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public bool Shown { get; set; }
}
