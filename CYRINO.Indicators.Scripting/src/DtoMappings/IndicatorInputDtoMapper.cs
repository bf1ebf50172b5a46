using CYRINO.Contracts.Enums;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Indicators.Sdk;

namespace CYRINO.Indicators.Scripting.DtoMappings;

/// <summary>
/// Bool and Int map across directly. Every other input kind becomes Number, so any kind added
/// later will show up as numeric.
/// </summary>
public class IndicatorInputDtoMapper : ILSCoreMapper<InputInfo, IndicatorInputDto>{
    public IndicatorInputDto ToMapped(InputInfo source)
    => new()
    {
        Name = source.Name,
        Type = source.Kind switch
        {
            InputKind.Bool => IndicatorInputType.Bool,
            InputKind.Int => IndicatorInputType.Int,
            _ => IndicatorInputType.Number
        },
        DefaultValue = source.DefaultValue,
        Min = source.Min,
        Max = source.Max,
        Step = source.Step
    };
}
