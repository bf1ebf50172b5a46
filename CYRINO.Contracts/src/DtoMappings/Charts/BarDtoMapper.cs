/*
 * Copies a price bar entity's time, open, high, low, close and volume one to one into a new
 * BarDto, with no conversion or validation.
 */
namespace CYRINO.Contracts.DtoMappings.Charts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Charts;
using DrabeTia.Mapper.Contracts;

public class BarDtoMapper: ILSCoreMapper<BarEntity,BarDto>
{
    public BarDto ToMapped(BarEntity source)
    {
        return new BarDto()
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
