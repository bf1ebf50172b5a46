/*
 * Maps a stored contract entity to its DTO field for field. PriceAlertDtoMapper also uses it for
 * an alert's nested contract.
 */
namespace CYRINO.Contracts.DtoMappings.Contracts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Contracts;
using DrabeTia.Mapper.Contracts;

public class ContractDtoMapper: ILSCoreMapper<ContractEntity,ContractDto>
{
    public ContractDto ToMapped(ContractEntity source)
    {
        // A null InstrumentKey becomes an empty string, so the DTO never holds null there.
        // ContractEntityMapper turns the empty string back into null, so the key survives a round
        // trip.
        return new ContractDto()
        { 
            Broker = source.Broker, 
            InstrumentKey = source.InstrumentKey ?? string.Empty,
            ConId = source.ConId, 
            Symbol = source.Symbol, 
            LocalSymbol = source.LocalSymbol, 
            SecurityType = source.SecurityType, 
            Exchange = source.Exchange, 
            PrimaryExchange = source.PrimaryExchange, 
            Currency = source.Currency, 
            LastTradeDateOrContractMonth = source.LastTradeDateOrContractMonth, 
            Strike = source.Strike, 
            Right = source.Right, 
            Multiplier = source.Multiplier, 
            TradingClass = source.TradingClass, 
        };
    }
}
