/*
 * Maps an execution DTO to a fill entity for storage, the reverse of ExecutionDtoMapper.
 */
namespace CYRINO.Contracts.DtoMappings.Executions;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Entities;
using DrabeTia.Mapper.Contracts;

public class FillEntityMapper: ILSCoreMapper<ExecutionDto,FillEntity>
{
    public FillEntity ToMapped(ExecutionDto source)
    {
        // A null Time becomes the default value of its type. An empty InstrumentKey or PositionId
        // is stored as null, undoing ExecutionDtoMapper's empty-string fill. Action is not copied,
        // because ExecutionDtoMapper derives it from Side again.
        return new FillEntity()
        { 
            ExecId = source.ExecId, 
            Time = source.Time ?? default,
            Account = source.Account, 
            ConId = source.ConId, 
            Broker = source.Broker, 
            InstrumentKey = string.IsNullOrEmpty(source.InstrumentKey) ? null : source.InstrumentKey,
            Symbol = source.Symbol, 
            LocalSymbol = source.LocalSymbol, 
            SecurityType = source.SecurityType, 
            Multiplier = source.Multiplier, 
            Side = source.Side, 
            Shares = source.Shares, 
            Price = source.Price, 
            Exchange = source.Exchange, 
            OrderId = source.OrderId, 
            PositionId = string.IsNullOrEmpty(source.PositionId) ? null : source.PositionId, 
            Commission = source.Commission, 
            CommissionCurrency = source.CommissionCurrency, 
            RealizedPnl = source.RealizedPnl, 
        };
    }
}
