/*
 * Copies a stored prop deal's id, time, symbol, position id, net amount and opening flag one to
 * one into a PropDealDto. PropDealEntityMapper is its exact reverse.
 */
namespace CYRINO.Contracts.DtoMappings.PropRules;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.PropRules;
using DrabeTia.Mapper.Contracts;

public class PropDealDtoMapper: ILSCoreMapper<PropDealEntity,PropDealDto>
{
    public PropDealDto ToMapped(PropDealEntity source)
    {
        return new PropDealDto()
        { 
            Id = source.Id, 
            Time = source.Time, 
            Symbol = source.Symbol, 
            PositionId = source.PositionId, 
            NetAmount = source.NetAmount, 
            IsOpening = source.IsOpening, 
        };
    }
}
