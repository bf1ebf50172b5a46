using System.Globalization;
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using DrabeTia.Mapper.Domain;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Helpers;

namespace CYRINO.Ibkr.DtoMappings.Executions;

/// <summary>
/// Maps a provider execution to the client DTO.
/// </summary>
public class IbkrExecutionDtoMapper : ILSCoreMapper<Execution, ExecutionDto>
{
    /// <summary>
    /// Maps one provider execution. An unparsable or non-positive multiplier maps to
    /// <see langword="null"/>.
    /// </summary>
    /// <param name="source">Provider execution.</param>
    /// <returns>The mapped DTO.</returns>
    public ExecutionDto ToMapped(Execution source)
    {
        // A ContractDto is built through the registered contract mapper, so it gets the same field
        // rules as any other contract.
        ContractDto contract = source.Contract.ToMapped<Contract, ContractDto>();

        // The execution carries the executing venue; the contract's venue is cleared.
        contract.Exchange = string.Empty;

        // The parsed text time is used only when the provider gives no structured time. A
        // multiplier of "100" gives 100, while "" or "0" gives null. Every commission field is
        // null, or an empty currency, when no commission report has arrived yet.
        return new ExecutionDto
        {
            ExecId = source.ExecId,
            Time = source.Time ?? IbTimeHelpers.Parse(source.TimeText),
            Account = source.Account,
            ConId = source.Contract.ConId,
            Symbol = source.Contract.Symbol,
            LocalSymbol = source.Contract.LocalSymbol,
            SecurityType = source.Contract.SecurityType,
            Multiplier = double.TryParse(source.Contract.Multiplier, NumberStyles.Float,
                CultureInfo.InvariantCulture, out double multiplier) && multiplier > 0d
                ? multiplier
                : null,
            Side = source.Side,
            Action = TradeMatchingHelpers.GetAction(source.Side),
            Shares = source.Shares,
            Price = source.Price,
            Exchange = source.Exchange,
            OrderId = source.OrderId,
            Commission = source.Commission?.Commission,
            CommissionCurrency = source.Commission?.Currency ?? string.Empty,
            RealizedPnl = source.Commission?.RealizedPnl,
            Contract = contract
        };
    }
}
