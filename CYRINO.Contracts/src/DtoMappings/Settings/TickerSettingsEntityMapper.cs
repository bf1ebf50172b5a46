/*
 * Maps one ticker-settings DTO back to its entity: the contract goes through ContractEntityMapper
 * and the live-update mode is copied. Contract is not null-tested here, so a null Contract is
 * handled only by that mapper.
 */
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.DtoMappings.Contracts;
using CYRINO.Contracts.Entities;

namespace CYRINO.Contracts.DtoMappings.Settings;

public class TickerSettingsEntityMapper : ILSCoreMapper<TickerSettingsDto, TickerSettingsEntity> {
    public TickerSettingsEntity ToMapped(TickerSettingsDto source) {
        return new TickerSettingsEntity {
            Contract = new ContractEntityMapper().ToMapped(source.Contract),
            ChartLiveUpdateMode = source.ChartLiveUpdateMode,
        };
    }
}
