/*
 * Turns a provider contract detail into its client DTO: the nested contract goes through the
 * generic ToMapped extension for Contract to ContractDto, and both trading-hour strings are parsed
 * into schedules against the detail's own time zone.
 */
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using DrabeTia.Mapper.Domain;
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Contracts;

/// <summary>
/// Maps <see cref="ContractDetails"/> to the client contract DTO.
/// </summary>
public class ContractDetailsDtoMapper : ILSCoreMapper<ContractDetails, ContractDetailsDto>
{
    /// <summary>
    /// Maps a provider contract detail to its DTO.
    /// </summary>
    /// <param name="source">The provider detail.</param>
    /// <returns>The mapped DTO.</returns>
    public ContractDetailsDto ToMapped(ContractDetails source)
    {
        // The raw TradingHours and LiquidHours text is kept next to its parsed schedule.
        // SecurityIds is copied into a new dictionary, so edits to the DTO's map leave the
        // provider's map unchanged.
        return new ContractDetailsDto
        {
            Contract = source.Contract.ToMapped<Contract, ContractDto>(),
            LongName = source.LongName,
            MinTick = source.MinTick,
            TimeZoneId = source.TimeZoneId,
            TradingHours = source.TradingHours,
            LiquidHours = source.LiquidHours,
            TradingSchedule = IbkrTradingHours.Parse(source.TradingHours, source.TimeZoneId),
            RegularSchedule = IbkrTradingHours.Parse(source.LiquidHours, source.TimeZoneId),
            Industry = source.Industry,
            Category = source.Category,
            Subcategory = source.Subcategory,
            ContractMonth = source.ContractMonth,
            MarketName = source.MarketName,
            ValidExchanges = source.ValidExchanges,
            UnderlyingConId = source.UnderlyingConId,
            SecurityIds = new Dictionary<string, string>(source.SecurityIds)
        };
    }
}
