using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Pipeline over the calendar sources and earnings data sources: their enabled state and the merged events.
/// </summary>
public interface ICalendarManager
{
    /// <summary>Raised when a source's enabled state changes.</summary>
    event Action? SourcesChanged;

    /// <summary>Every source with its enabled state.</summary>
    IReadOnlyList<CalendarSourceStateDto> GetSources();

    /// <summary>Enables or disables a source (persisted).</summary>
    void SetSourceEnabled(CalendarSource source, bool enabled);

    /// <summary>
    /// Raised when an earnings data source's enabled state changes.
    /// </summary>
    event Action? EarningsDataSourcesChanged;

    /// <summary>Every earnings data source with its enabled state.</summary>
    IReadOnlyList<EarningsDataSourceStateDto> GetEarningsDataSources();

    /// <summary>Enables or disables an earnings data source (persisted).</summary>
    void SetEarningsDataSourceEnabled(EarningsDataSource source, bool enabled);

    /// <summary>Runs the query over every enabled source.</summary>
    Task<CalendarResultDto> GetEventsAsync(GetCalendarEventsRequest request, CancellationToken cancellationToken = default);

    /// <summary>Returns each enabled source's cached events without refreshing.</summary>
    Task<CalendarResultDto> GetCachedEventsAsync(GetCalendarEventsRequest request, CancellationToken cancellationToken = default);
}
