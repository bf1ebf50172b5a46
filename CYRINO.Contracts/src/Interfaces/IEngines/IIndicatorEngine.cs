using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;

namespace CYRINO.Contracts.Interfaces.IEngines;

/// <summary>
/// The indicator engine: built-in indicators plus
/// user C# scripts compiled against the SDK, all over
/// one uniform bar series.
/// </summary>
public interface IIndicatorEngine
{
    /// <summary>The built-in indicator definitions.</summary>
    IReadOnlyList<IndicatorDefinitionDto> GetBuiltInDefinitions();

    /// <summary>
    /// Compiles a C# script against the SDK, replacing any previous compilation under the same id.
    /// </summary>
    IndicatorDefinitionDto CompileScript(string definitionId, string fileName, string filePath, string source, CancellationToken cancellationToken = default);

    /// <summary>
    /// Drops the compiled script under this id, so it is no longer available to runs.
    /// </summary>
    void RemoveScript(string definitionId);

    /// <summary>
    /// One compute pass over <paramref name="bars"/> for the given runs, within <paramref name="budget"/>.
    /// </summary>
    IReadOnlyList<IndicatorResultDto> Compute(IReadOnlyList<BarDto> bars, bool isIntraday, IReadOnlyList<IndicatorRunDto> runs, TimeSpan budget);

    /// <summary>The path of the SDK assembly scripts are compiled against.</summary>
    string GetSdkAssemblyPath();
}
