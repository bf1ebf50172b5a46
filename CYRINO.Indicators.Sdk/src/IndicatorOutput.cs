/*
 * Immutable bundle of an indicator's display settings, its input list and its plotted series.
 */
namespace CYRINO.Indicators.Sdk;

public sealed record IndicatorOutput(
    string Name,
    string ShortName,
    PaneKind Pane,
    double? ScaleMin,
    double? ScaleMax,
    int? Decimals,
    IReadOnlyList<InputInfo> Inputs,
    IReadOnlyList<PlotOutput> Plots);
