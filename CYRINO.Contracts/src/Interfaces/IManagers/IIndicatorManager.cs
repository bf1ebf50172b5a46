using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Requests.Indicators;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Indicator scripts: their definitions, per-user instances and computed results.
/// </summary>
public interface IIndicatorManager
{
    /// <summary>
    /// Raised when the registry's definition set changes — the scanner's background poll, and the
    /// worker only while at least one script is running. Carries what was added, changed, or
    /// removed, so a page discards an instance of a script it no longer has.
    /// </summary>
    event Action<IReadOnlyCollection<string>> DefinitionsChanged;

    /// <summary>
    /// The definitions are synchronous reads. GetDefinition returns null for an id that
    /// DefinitionsChanged has reported removed.
    /// </summary>
    IReadOnlyList<IndicatorDefinitionDto> GetDefinitions();
    IndicatorDefinitionDto? GetDefinition(string definitionId);
    /// <summary>
    /// The directory the script definitions are read from.
    /// </summary>
    string GetScriptsDirectory();

    /// <summary>
    /// The per-script background workers, one per free script, until the app stops: each sweeps its
    /// script at the interval of its lowest-rated enabled replica, holding no broker resource between
    /// passes, and a worker's pass discovers a replica enabled after it first looked. A premium
    /// script holds no worker at all — it runs in the requesting user's own backend.
    /// </summary>
    Task RunAsync(CancellationToken stoppingToken);

    /// <summary>
    /// A replica of a script for the calling user — its default inputs. A second copy for the same
    /// user under another name is the whole reason <see cref="IndicatorDefinitionDto"/> has one.
    /// </summary>
    IndicatorInstanceDto CreateInstance(string definitionId);

    /// <summary>
    /// Returns the instance with its new inputs; callers should replace their copy with it.
    /// </summary>
    IndicatorInstanceDto UpdateInputs(UpdateIndicatorInputsRequest request);

    /// <summary>
    /// What to draw, conditions keyed by their plot local, one result per plot. Each column comes
    /// from the reading the background pass stored under the user's own secret while a replica is
    /// running, and computes inline otherwise.
    /// </summary>
    IReadOnlyList<IndicatorResultDto> Compute(ComputeIndicatorsRequest request);
}
