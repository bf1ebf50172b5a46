/*
 * Converts a cash movement entity into its DTO by copying its six fields unchanged; no value is
 * converted or validated.
 */
namespace CYRINO.Contracts.DtoMappings.AccountPerformance;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.AccountPerformance;
using DrabeTia.Mapper.Contracts;

public class CashMovementDtoMapper: ILSCoreMapper<CashMovementEntity,CashMovementDto>
{
    /// <summary>
    /// A null source throws on the first field read, and a field new to either type needs its own
    /// line here.
    /// </summary>
    public CashMovementDto ToMapped(CashMovementEntity source)
    {
        return new CashMovementDto()
        { 
            Date = source.Date, 
            Kind = source.Kind, 
            Amount = source.Amount, 
            AmountInCurrency = source.AmountInCurrency, 
            Currency = source.Currency, 
            Description = source.Description, 
        };
    }
}
