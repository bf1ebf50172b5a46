/*
 * Contract keyed by owner object: Watch registers event keys, Unwatch removes them, and RunAsync
 * takes a required token.
 */
using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface IReleaseStatsBackfillManager
{
    string ReferenceTicker { get; }
    void Watch(object owner, IReadOnlyList<EconomicEventKeyDto> events);
    void Unwatch(object owner);
    Task RunAsync(CancellationToken cancellationToken);
}
