/*
 * One indicator instance: its own id, the definition id, named numeric inputs, a visibility flag
 * and optional per-plot colors keyed by name.
 */
namespace CYRINO.Contracts.Entities;

public class IndicatorInstanceEntity
{
    public string Id { get; set; } = string.Empty;
    public string DefinitionId { get; set; } = string.Empty;
    public Dictionary<string, double> Inputs { get; set; } = [];
    public bool IsVisible { get; set; } = true;
    public Dictionary<string, uint>? PlotColors { get; set; }
}
