/*
 * Contract for stats stored per symbol, economic event and release: get one, which may be null, or
 * all of them, save one, and get their averages. Changed carries a ReleaseStatsChangedDto, and the
 * symbol may be null in every call.
 */
using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IReleaseStatsManager
{
    event Action<ReleaseStatsChangedDto>? Changed;
    ReleaseStatsEntryDto? Get(string? symbol, EconomicEventKeyDto economicEvent, EconomicReleaseDto release);
    IReadOnlyList<ReleaseStatsEntryDto> GetAll(string? symbol, EconomicEventKeyDto economicEvent);
    void Save(string? symbol, EconomicEventKeyDto economicEvent, EconomicReleaseDto release, CalendarEventStatsDto stats);
    CalendarStatsAveragesDto GetAverages(string? symbol, EconomicEventKeyDto economicEvent);
}
