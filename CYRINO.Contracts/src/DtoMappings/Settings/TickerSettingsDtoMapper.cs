/*
 * Maps one ticker's settings to a DTO: the contract goes through ContractDtoMapper and the chart
 * live-update mode is copied. Contract is passed on without a null test, so null handling rests
 * with that mapper.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.DtoMappings.Contracts;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class TickerSettingsDtoMapper : ILSCoreMapper<TickerSettingsEntity, TickerSettingsDto> {
    public TickerSettingsDto ToMapped(TickerSettingsEntity source) {
        return new TickerSettingsDto {
            Contract = new ContractDtoMapper().ToMapped(source.Contract),
            ChartLiveUpdateMode = source.ChartLiveUpdateMode,
        };
    }
}
