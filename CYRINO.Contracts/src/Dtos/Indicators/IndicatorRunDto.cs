/*
 * Names an indicator definition and its numeric inputs, keyed by name.
 */
namespace CYRINO.Contracts.Dtos.Indicators;

public class IndicatorRunDto
{
    public string DefinitionId { get; set; } = string.Empty;
    public Dictionary<string, double> Inputs { get; set; } = new();
}
