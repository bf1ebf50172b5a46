/*
 * Holds the namespaces imported by indicator scripts and four timings from 250 ms to 2 seconds.
 */
namespace CYRINO.Contracts.Constants;

public static class IndicatorConstants
{
    /// <summary>The namespaces every indicator script (and the workspace csproj) imports.</summary>
    public static readonly IReadOnlyList<string> ScriptUsings =
        ["System", "System.Collections.Generic", "System.Linq", "CYRINO.Indicators.Sdk"];

    /// <summary>
    /// Equal to PollInterval.
    /// </summary>
    public static readonly TimeSpan ComputeBudget = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(2);
    /// <summary>
    /// A quarter second, half of ReloadDebounce.
    /// </summary>
    public static readonly TimeSpan ComputeDebounce = TimeSpan.FromMilliseconds(250);
    public static readonly TimeSpan ReloadDebounce = TimeSpan.FromMilliseconds(500);
}
