using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Enums;
using DrabeTia.Mapper.Contracts;
using SdkIndicators = CYRINO.Indicators.Sdk;
using SdkLineStyle = CYRINO.Indicators.Sdk.LineStyle;
using SdkMarkerPosition = CYRINO.Indicators.Sdk.MarkerPosition;
using SdkMarkerShape = CYRINO.Indicators.Sdk.MarkerShape;
using SdkPlotKind = CYRINO.Indicators.Sdk.PlotKind;
using PlotOutput = CYRINO.Indicators.Sdk.PlotOutput;

namespace CYRINO.Indicators.Scripting.DtoMappings;

/// <summary>
/// Maps a Sdk.Indicators <see cref="PlotOutput"/> to an
/// <see cref="IndicatorPlotDto"/> (Contracts.Dtos.Indicators). Sdk uses
/// uint colours and enums that mirror but are not the same type as the Contracts
/// enums, so the enum values are carried across case by case.
/// </summary>
public class IndicatorPlotDtoMapper : ILSCoreMapper<PlotOutput, IndicatorPlotDto>
{
    /// <summary>
    /// Maps a Sdk plot output into an <see cref="IndicatorPlotDto"/> instance.
    /// </summary>
    /// <param name="source">The local Sdk <see cref="PlotOutput"/> to convert.</param>
    /// <returns>The mapped <see cref="IndicatorPlotDto"/> instance.</returns>
    public IndicatorPlotDto ToMapped(PlotOutput source) => new()
    {
        Name = source.Name,
        Kind = source.Kind switch
        {
            SdkPlotKind.Band => IndicatorPlotKind.Band,
            SdkPlotKind.Level => IndicatorPlotKind.Level,
            SdkPlotKind.Histogram => IndicatorPlotKind.Histogram,
            SdkPlotKind.Markers => IndicatorPlotKind.Markers,
            _ => IndicatorPlotKind.Line
        },
        Color = source.Color.ToArgb(),
        Color2 = source.Color2?.ToArgb(),
        BarColors = source.BarColors?.Select(x => x.ToArgb()).ToArray(),
        Width = source.Width,
        LineStyle = source.LineStyle switch
        {
            SdkIndicators.LineStyle.Dashed => IndicatorLineStyle.Dashed,
            SdkIndicators.LineStyle.Dotted => IndicatorLineStyle.Dotted,
            _ => IndicatorLineStyle.Solid
        },
        Values = source.Values,
        Values2 = source.Values2,
        Level = source.Level,
        Shape = source.Shape switch
        {
            SdkMarkerShape.Circle => IndicatorMarkerShape.Circle,
            SdkMarkerShape.TriangleUp => IndicatorMarkerShape.Arrow,
            SdkMarkerShape.Square => IndicatorMarkerShape.Label,
            SdkMarkerShape.TriangleDown => IndicatorMarkerShape.LabelBelow,
            _ => IndicatorMarkerShape.Cross
        },
        Position = source.Position switch
        {
            SdkMarkerPosition.AboveBar => IndicatorMarkerPosition.AboveBar,
            SdkMarkerPosition.BelowBar => IndicatorMarkerPosition.BelowBar,
            _ => IndicatorMarkerPosition.AtValue
        }
    };

    /// <summary>
    /// Maps a Sdk.Indicators PaneKind to its IndicatorPane counterpart.
    /// </summary>
    public static IndicatorPane ToPane(SdkIndicators.PaneKind pane) => pane switch
    {
        SdkIndicators.PaneKind.Volume => IndicatorPane.Volume,
        SdkIndicators.PaneKind.Separate => IndicatorPane.Separate,
        _ => IndicatorPane.Chart
    };
}
