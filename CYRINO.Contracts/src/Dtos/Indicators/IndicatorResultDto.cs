/*
 * Holds the result of running one indicator instance: its identifiers, label, pane, plots,
 * optional scale bounds and decimals, bar count and an optional error.
 */
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.Indicators;

public class IndicatorResultDto
{
    public string InstanceId { get; set; } = string.Empty;
    public string DefinitionId { get; set; } = string.Empty;
    public string Label { get; set; } = string.Empty;
    /// <summary>
    /// Starts as true, so a result is shown unless it is hidden explicitly.
    /// </summary>
    public bool IsVisible { get; set; } = true;
    public IndicatorPane Pane { get; set; }
    public List<IndicatorPlotDto> Plots { get; set; } = new();
    public double? ScaleMin { get; set; }
    public double? ScaleMax { get; set; }
    public int? Decimals { get; set; }
    public int BarCount { get; set; }
    public string? Error { get; set; }
}
