using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Contracts;

/// <summary>
/// Maps the wire-level <see cref="ContractDto"/> to the full IBKR <see cref="Contract"/> model.
/// </summary>
public class IbkrContractMapper : ILSCoreMapper<ContractDto, Contract>
{
    /// <summary>
    /// Maps the query DTO to an IBKR contract. A resolved conId alone is sufficient; otherwise the
    /// descriptive fields are sent and IBKR resolves the contract.
    /// </summary>
    /// <param name="source">Query DTO.</param>
    /// <returns>The IBKR contract.</returns>
    public Contract ToMapped(ContractDto source)
    {
        // News providers are sent with conId, symbol, security type and exchange only.
        if (source.SecurityType == "NEWS")
            return new Contract { ConId = source.ConId, Symbol = source.Symbol, SecurityType = source.SecurityType, Exchange = source.Exchange };

        // Once a conId is known, only it and a routing exchange are sent, and an empty exchange
        // falls back to SMART. Otherwise the contract is described by its fields, with a zero or
        // null strike left unset so it does not narrow the match.
        return source.ConId > 0
            ? new Contract
            {
                ConId = source.ConId,
                Exchange = string.IsNullOrEmpty(source.Exchange) ? "SMART" : source.Exchange
            }
            : new Contract
            {
                Symbol = source.Symbol,
                SecurityType = source.SecurityType,
                Exchange = source.Exchange,
                PrimaryExchange = source.PrimaryExchange,
                Currency = source.Currency,
                LocalSymbol = source.LocalSymbol,
                LastTradeDateOrContractMonth = source.LastTradeDateOrContractMonth,
                Strike = source.Strike is > 0 ? source.Strike : null,
                Right = source.Right,
                Multiplier = source.Multiplier,
                TradingClass = source.TradingClass
            };
    }
}
