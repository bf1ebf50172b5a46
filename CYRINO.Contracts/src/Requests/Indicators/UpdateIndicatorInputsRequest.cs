using CYRINO.Contracts.Dtos.Indicators;

namespace CYRINO.Contracts.Requests.Indicators;

/// <summary>
/// Definition and Instance default to new objects. Inputs holds numbers only, keyed by input name.
/// </summary>
public class UpdateIndicatorInputsRequest
{
    public IndicatorDefinitionDto Definition { get; set; } = new();

    public IndicatorInstanceDto Instance { get; set; } = new();

    /// <summary>The numeric input values, keyed by the definition input's name.</summary>
    public Dictionary<string, double> Inputs { get; set; } = [];
}
