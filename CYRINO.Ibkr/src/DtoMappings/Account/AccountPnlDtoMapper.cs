/*
 * Copies the daily, unrealized and realized profit-and-loss figures from an IBKR.Net AccountPnl
 * into a new AccountPnlDto, unchanged.
 */
using CYRINO.Contracts.Dtos.Account;

using DrabeTia.Mapper.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Account;

public class AccountPnlDtoMapper : ILSCoreMapper<IBKR.Net.AccountPnl, AccountPnlDto>
{
	public AccountPnlDto ToMapped(IBKR.Net.AccountPnl source)
	{
		return new AccountPnlDto
		{
			DailyPnl = source.DailyPnl,
			UnrealizedPnl = source.UnrealizedPnl,
			RealizedPnl = source.RealizedPnl
		};
	}
}
