namespace CYRINO.Contracts.DtoMappings.Flex;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Dtos.Flex;
using DrabeTia.Mapper.Contracts;

// The flex `Trade` element carries the contract ids (conid/symbol/assetCategory) but not the
// broker/instrumentKey natural keys, hence this maps the contract fields only.
public class FlexTradeFillEntityMapper: ILSCoreMapper<FlexTradeDto,FillEntity>
{
    /// <summary>
    /// Empty strings mean "absent" here, because the checks use Length &gt; 0. If there is no
    /// underlying symbol, Symbol is used and LocalSymbol is left empty.
    /// </summary>
    public FillEntity ToMapped(FlexTradeDto source)
    {
        // Local symbol = the underlying (futures/CFDs expose the continuous root); the
        // contract-month alias lives in LocalSymbol.
        string local = source.UnderlyingSymbol.Length > 0 ? source.UnderlyingSymbol : source.Symbol;
        // ExecId is chosen in order: the real ExecId, then "flex:" + TradeId, then an empty
        // string. A missing Time becomes default(DateTime). Broker, InstrumentKey, OrderId and
        // PositionId are not set.
        return new FillEntity()
        { 
            // Without an execution id, a `flex:`-prefixed trade id stands in as the ExecId.
            ExecId = source.ExecId.Length > 0 ? source.ExecId : source.TradeId.Length > 0 ? "flex:" + source.TradeId : string.Empty, 
            TradeId = source.TradeId, 
            Time = source.Time ?? default, 
            Account = source.Account, 
            ConId = source.ConId, 
            Symbol = local, 
            LocalSymbol = source.Symbol != local ? source.Symbol : string.Empty, 
            SecurityType = source.AssetCategory, 
            Multiplier = source.Multiplier, 
            Side = source.Side, 
            Shares = source.Quantity, 
            Price = source.Price, 
            Exchange = source.Exchange, 
            Commission = source.Commission, 
            CommissionCurrency = source.CommissionCurrency, 
            RealizedPnl = source.RealizedPnl, 
        };
    }
}
