using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Contracts;

/// <summary>
/// Maps an IBKR wire contract to the broker-neutral DTO.
/// </summary>
public class IbkrContractDtoMapper : ILSCoreMapper<Contract, ContractDto>
{
    /// <summary>
    /// Maps a resolved wire contract to its DTO.
    /// </summary>
    /// <param name="source">Provider contract.</param>
    /// <returns>The mapped DTO.</returns>
    public ContractDto ToMapped(Contract source)
    {
        // A missing strike becomes 0, so the reverse mapping treats this contract as having no
        // strike, because only a positive strike is sent back.
        return new ContractDto
        {
            ConId = source.ConId,
            Symbol = source.Symbol,
            LocalSymbol = source.LocalSymbol,
            SecurityType = source.SecurityType,
            Exchange = source.Exchange,
            PrimaryExchange = source.PrimaryExchange,
            Currency = source.Currency,
            LastTradeDateOrContractMonth = source.LastTradeDateOrContractMonth,
            Strike = source.Strike ?? default,
            Right = source.Right,
            Multiplier = source.Multiplier,
            TradingClass = source.TradingClass
        };
    }
}
