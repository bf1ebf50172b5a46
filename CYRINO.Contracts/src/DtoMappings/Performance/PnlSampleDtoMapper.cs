/*
 * Maps a stored P&L sample to a point DTO: its time, with the entity's DailyPnl carried over as
 * the generic Value.
 */
namespace CYRINO.Contracts.DtoMappings.Performance;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Performance;
using DrabeTia.Mapper.Contracts;

public class PnlSampleDtoMapper: ILSCoreMapper<PnlSampleEntity,PnlSampleDto>
{
    public PnlSampleDto ToMapped(PnlSampleEntity source)
    {
        return new PnlSampleDto()
        { 
            Time = source.Time, 
            Value = source.DailyPnl, 
        };
    }
}
