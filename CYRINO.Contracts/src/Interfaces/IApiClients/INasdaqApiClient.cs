using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>HTTP client for the open Nasdaq data endpoints (earnings/IPO/dividend calendars plus public insider filings).</summary>
public interface INasdaqApiClient
{
    /// <summary>
    /// Fetches one day of a Nasdaq calendar.
    /// </summary>
    Task<IReadOnlyList<CalendarEventDto>> GetCalendarAsync(NasdaqCalendar calendar, DateOnly day, CancellationToken cancellationToken = default);

    /// <summary>
    /// <see cref="GetCalendarAsync"/> for background work, queued behind interactive requests.
    /// </summary>
    Task<IReadOnlyList<CalendarEventDto>> GetCalendarInBackgroundAsync(NasdaqCalendar calendar, DateOnly day, CancellationToken cancellationToken = default);
}
