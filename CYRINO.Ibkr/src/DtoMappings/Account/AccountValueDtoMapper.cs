/*
 * Copies account, tag, value and currency from an IBKR.Net AccountValue into a new AccountValueDto
 * one to one, without conversion.
 */
using CYRINO.Contracts.Dtos.Account;

using DrabeTia.Mapper.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Account;

public class AccountValueDtoMapper : ILSCoreMapper<IBKR.Net.AccountValue, AccountValueDto>
{
	public AccountValueDto ToMapped(IBKR.Net.AccountValue source)
	{
		return new AccountValueDto
		{
			Account = source.Account,
			Tag = source.Tag,
			Value = source.Value,
			Currency = source.Currency
		};
	}
}
