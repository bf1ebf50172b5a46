/*
 * Copies a BarDto's time, prices and volume one to one into a new BarEntity, the exact reverse of
 * BarDtoMapper, so a round trip keeps every bar field.
 */
namespace CYRINO.Contracts.DtoMappings.Charts;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Entities;
using DrabeTia.Mapper.Contracts;

public class BarEntityMapper: ILSCoreMapper<BarDto,BarEntity>
{
    public BarEntity ToMapped(BarDto source)
    {
        return new BarEntity()
        { 
            Time = source.Time, 
            Open = source.Open, 
            High = source.High, 
            Low = source.Low, 
            Close = source.Close, 
            Volume = source.Volume, 
        };
    }
}
