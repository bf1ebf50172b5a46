/*
 * Maps a contract DTO back to its entity, copying each contract field as is, the reverse of
 * ContractDtoMapper.
 */
namespace CYRINO.Contracts.DtoMappings.Contracts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Entities;
using DrabeTia.Mapper.Contracts;

public class ContractEntityMapper: ILSCoreMapper<ContractDto,ContractEntity>
{
    public ContractEntity ToMapped(ContractDto source)
    {
        // An empty or null InstrumentKey is stored as null, matching ContractDtoMapper's
        // empty-string form. Example: "" in the DTO becomes null in the entity, and "" again when
        // mapped back.
        return new ContractEntity()
        { 
            Broker = source.Broker,
            InstrumentKey = string.IsNullOrEmpty(source.InstrumentKey) ? null : source.InstrumentKey,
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
