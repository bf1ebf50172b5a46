/*
 * Copies a PropDealDto field for field into a new PropDealEntity with no defaults or checks, the
 * reverse of PropDealDtoMapper, so a deal keeps all six fields across a round trip.
 */
namespace CYRINO.Contracts.DtoMappings.PropRules;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.PropRules;
using DrabeTia.Mapper.Contracts;

public class PropDealEntityMapper: ILSCoreMapper<PropDealDto,PropDealEntity>
{
    public PropDealEntity ToMapped(PropDealDto source)
    {
        return new PropDealEntity()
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
