/*
 * Maps a stored price alert to its DTO. It reuses ContractDtoMapper for the nested contract, so
 * the alert's contract follows the same empty-string instrument key rule as plain contracts.
 */
namespace CYRINO.Contracts.DtoMappings.PriceAlerts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.PriceAlerts;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.DtoMappings.Contracts;

public class PriceAlertDtoMapper: ILSCoreMapper<PriceAlertEntity,PriceAlertDto>
{
    public PriceAlertDto ToMapped(PriceAlertEntity source)
    {
        // The contract is mapped without a null check, so the entity must carry a contract.
        return new PriceAlertDto()
        { 
            Id = source.Id, 
            Contract = new ContractDtoMapper().ToMapped(source.Contract), 
            Price = source.Price, 
            Condition = source.Condition, 
            Note = source.Note, 
            CreatedAt = source.CreatedAt, 
            TriggeredAt = source.TriggeredAt, 
            TriggerPrice = source.TriggerPrice, 
        };
    }
}
