/*
 * Copies an IB per-position P&L update straight into a PositionPnlDto: the position, the daily,
 * unrealized and realized P&L, and the market value.
 */
using IBKR.Net;
using DrabeTia.Mapper.Contracts;
using CYRINO.Contracts.Dtos.Positions;

namespace CYRINO.Ibkr.DtoMappings.Positions;

public class PositionPnlDtoMapper : ILSCoreMapper<PositionPnl, PositionPnlDto>
{
	public PositionPnlDto ToMapped(PositionPnl source) => new()
	{
		Position = source.Position,
		DailyPnl = source.DailyPnl,
		UnrealizedPnl = source.UnrealizedPnl,
		RealizedPnl = source.RealizedPnl,
		MarketValue = source.MarketValue,
	};
}
