/*
 * Wraps an indicator definition for a selection list, passing through its id, name and error. It
 * derives a kind label from the definition's source and compile state.
 */
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;

namespace CYRINO.App.Widgets.Chart;

public class IndicatorChoiceItem
{
    private readonly IndicatorDefinitionDto definition;

    public IndicatorChoiceItem(IndicatorDefinitionDto definition)
    {
        this.definition = definition;
    }

    public string Id => definition.Id;

    public string Name => definition.Name;

    /// <summary>
    /// Built-in is checked first. Only non-built-in definitions that are still compiling get the
    /// compiling label.
    /// </summary>
    public string Kind => definition.Source == IndicatorSource.BuiltIn ? "Built-in" : definition.IsCompiling ? "Script · compiling…" : "Script";

    public string? Error => definition.Error;

    public bool HasError => definition.Error is not null;
}
