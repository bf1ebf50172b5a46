using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.ICalendarSources;

/// <summary>One economic-calendar source for the calendar window, each with its own release IDs.</summary>
public interface ICalendarSource
{
    /// <summary>
    /// Stable key of the source, used to store its enabled state and to tell its release IDs from
    /// those of other sources.
    /// </summary>
    CalendarSource Id { get; }
    string Name { get; }
    /// <summary>
    /// False while the source cannot be queried; UnavailableMessage then gives the reason.
    /// </summary>
    bool IsAvailable { get; }
    string? UnavailableMessage { get; }

    /// <summary>
    /// Queries the source over the network.
    /// </summary>
    Task<CalendarSourceResultDto> GetEventsAsync(CalendarSourceQueryDto query, CancellationToken cancellationToken = default);

    /// <summary>Reads only the local cache (no network).</summary>
    CalendarSourceResultDto GetCachedEvents(CalendarSourceQueryDto query);
}
