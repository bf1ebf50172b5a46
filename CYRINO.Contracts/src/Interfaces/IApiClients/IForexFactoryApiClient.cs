using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>HTTP client for ForexFactory's public weekly-calendar XML feeds.</summary>
public interface IForexFactoryApiClient
{
    /// <summary>
    /// Every event in the given range, merged from the weekly feeds.
    /// </summary>
    Task<IReadOnlyList<CalendarEventDto>> GetCalendarAsync(DateOnly first, DateOnly last, CancellationToken cancellationToken = default);

    /// <summary>The current week's feed only.</summary>
    Task<IReadOnlyList<CalendarEventDto>> GetThisWeekAsync(CancellationToken cancellationToken = default);
}
