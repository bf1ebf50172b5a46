using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;

namespace CYRINO.App.Widgets.GammaExposure;

/// <summary>
/// Picklist option shown in the side panel. Wraps a <see cref="GammaExposureRefreshInterval" /> enum with a formatted <see cref="Label" /> so
/// the dropdown renders friendlier text than the raw enum name.
/// </summary>
public class RefreshIntervalOption(GammaExposureRefreshInterval interval)
{
    public GammaExposureRefreshInterval Interval { get; } = interval;
    /// <summary>
    /// Formatted again on every read.
    /// </summary>
    public string Label => GammaExposureHelpers.FormatRefreshInterval(Interval);

    /// <summary>
    /// Items shown without a data template display ToString, so the dropdown shows Label.
    /// </summary>
    public override string ToString() => Label;
}
