using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// The calendar's stats panel: one economic release's detail and a contract's trading sessions.
/// </summary>
public interface ICalendarStatsManager
{
    /// <summary>The detail for one economic release, merged from the enabled sources that carry it.</summary>
    Task<CalendarEventStatsDto> GetReleaseStatsAsync(GetEconomicReleaseStatsRequest request, CancellationToken cancellationToken = default);

    /// <summary>The cached stats without refetching (empty when nothing is cached).</summary>
    CalendarEventStatsDto GetCachedReleaseStats(GetEconomicReleaseStatsRequest request);

    /// <summary>The contract's trading hours (full session).</summary>
    Task<TradingScheduleDto> GetTradingHoursAsync(ContractDto contract, CancellationToken cancellationToken = default);

    /// <summary>
    /// The contract's regular trading hours session.
    /// </summary>
    Task<TradingScheduleDto> GetRegularHoursAsync(ContractDto contract, CancellationToken cancellationToken = default);
}
