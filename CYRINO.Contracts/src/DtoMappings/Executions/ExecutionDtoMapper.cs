/*
 * Turns a stored fill entity into an execution DTO. It copies the trade fields, replaces a null
 * InstrumentKey or PositionId with an empty string, and derives Action from the fill's side.
 */
namespace CYRINO.Contracts.DtoMappings.Executions;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Helpers;
using DrabeTia.Mapper.Contracts;

public class ExecutionDtoMapper: ILSCoreMapper<FillEntity,ExecutionDto>
{
    public ExecutionDto ToMapped(FillEntity source)
    {
        // Action is not read from the fill; TradeMatchingHelpers.GetAction computes it from Side
        // on every call, so it always agrees with Side. FillEntityMapper, going the other way,
        // writes nothing back for Action.
        return new ExecutionDto()
        { 
            ExecId = source.ExecId, 
            Time = source.Time, 
            Account = source.Account, 
            ConId = source.ConId, 
            Broker = source.Broker, 
            InstrumentKey = source.InstrumentKey ?? string.Empty,
            Symbol = source.Symbol, 
            LocalSymbol = source.LocalSymbol, 
            SecurityType = source.SecurityType, 
            Multiplier = source.Multiplier, 
            Side = source.Side, 
            Action = TradeMatchingHelpers.GetAction(source.Side), 
            Shares = source.Shares, 
            Price = source.Price, 
            Exchange = source.Exchange, 
            OrderId = source.OrderId, 
            PositionId = source.PositionId ?? string.Empty, 
            Commission = source.Commission, 
            CommissionCurrency = source.CommissionCurrency, 
            RealizedPnl = source.RealizedPnl, 
        };
    }
}
