/*
 * Converts an account day snapshot entity into its DTO by copying each of its ten fields one to
 * one, with no conversion or checks.
 */
namespace CYRINO.Contracts.DtoMappings.AccountPerformance;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.AccountPerformance;
using DrabeTia.Mapper.Contracts;

public class AccountDaySnapshotDtoMapper: ILSCoreMapper<AccountDaySnapshotEntity,AccountDaySnapshotDto>
{
    /// <summary>
    /// Reads source without a null check, so a null source throws on the first field read; a field
    /// added to either type must be added here or it keeps its default.
    /// </summary>
    public AccountDaySnapshotDto ToMapped(AccountDaySnapshotEntity source)
    {
        return new AccountDaySnapshotDto()
        { 
            Date = source.Date, 
            NetLiquidation = source.NetLiquidation, 
            DailyPnl = source.DailyPnl, 
            RealizedPnl = source.RealizedPnl, 
            UnrealizedPnl = source.UnrealizedPnl, 
            CashFlow = source.CashFlow, 
            Source = source.Source, 
            FirstUpdate = source.FirstUpdate, 
            LastUpdate = source.LastUpdate, 
            Currency = source.Currency, 
        };
    }
}
