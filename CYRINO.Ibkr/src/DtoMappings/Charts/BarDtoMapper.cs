/*
 * Copies an IBKR.Net Bar into a BarDto field for field, except that a negative volume is replaced
 * by zero.
 */
using CYRINO.Contracts.Dtos.Charts;

using DrabeTia.Mapper.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Charts;

public class BarDtoMapper : ILSCoreMapper<IBKR.Net.Bar, BarDto>
{
	public BarDto ToMapped(IBKR.Net.Bar source)
	{
		return new BarDto
		{
			Time = source.Time,
			Open = source.Open,
			High = source.High,
			Low = source.Low,
			Close = source.Close,
			Volume = ((source.Volume < 0m) ? 0m : source.Volume)
		};
	}
}
