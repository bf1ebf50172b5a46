using CYRINO.Contracts.Dtos.Indicators;

namespace CYRINO.Indicators.Scripting;

/// <summary>
/// Success is derived from Assembly alone, never set separately.
/// </summary>
public sealed class ScriptCompileResult
{
    public bool Success => Assembly != null;

    /// <summary>
    /// Defaults to an empty list, so callers can enumerate diagnostics without a null check.
    /// </summary>
    public List<IndicatorDiagnosticDto> Diagnostics { get; init; } = [];

    /// <summary>The compiled assembly image; null when Success is false.</summary>
    public byte[]? Assembly { get; init; }

    /// <summary>Debug symbols matching Assembly, if any.</summary>
    public byte[]? Pdb { get; init; }

    /// <summary>Name of the compiled type.</summary>
    public string? TypeName { get; init; }
}
