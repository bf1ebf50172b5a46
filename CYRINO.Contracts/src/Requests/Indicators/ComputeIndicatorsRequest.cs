using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Indicators;

namespace CYRINO.Contracts.Requests.Indicators;

/// <summary>
/// All lists default to empty, never null unless set so. IsIntraday defaults to false.
/// </summary>
public class ComputeIndicatorsRequest
{
    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    public IReadOnlyList<BarDto> Bars { get; set; } = [];

    /// <summary>The visible indicators and their input and style values.</summary>
    public IReadOnlyList<IndicatorInstanceDto> Indicators { get; set; } = [];

    /// <summary>Whether the loaded bars are intraday bars.</summary>
    public bool IsIntraday { get; set; }
}
