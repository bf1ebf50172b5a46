/*
 * Turns a WshEventQueryDto into an IBKR.Net WshEventDataRequest, carrying the filter, date range
 * and total limit across unchanged.
 */
using CYRINO.Contracts.Dtos.Calendar;

using DrabeTia.Mapper.Contracts;

namespace CYRINO.Ibkr.DtoMappings.Calendar;

public class WshEventDataRequestMapper : ILSCoreMapper<WshEventQueryDto, IBKR.Net.WshEventDataRequest>
{
	public IBKR.Net.WshEventDataRequest ToMapped(WshEventQueryDto source)
	{
		return new IBKR.Net.WshEventDataRequest
		{
			Filter = source.Filter,
			StartDate = source.StartDate,
			EndDate = source.EndDate,
			TotalLimit = source.TotalLimit
		};
	}
}
