using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// History streams in phases. The cache-only read below never starts a fetch.
/// </summary>
public interface IEconomicHistoryManager
{
    /// <summary>Fresh prior-period readings phase first, then any outlook readings the feed is missing.</summary>
    IAsyncEnumerable<EconomicHistoryProgressDto> GetHistoryAsync(GetEconomicHistoryRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// PrefillAsync takes no request, so the set of events it fills is the manager's own choice.
    /// </summary>
    Task<EconomicPrefillResultDto> PrefillAsync(CancellationToken cancellationToken = default);

    /// <summary>Cache-only: what the last backfill left for the given events.</summary>
    IReadOnlyDictionary<EconomicEventKeyDto, IReadOnlyList<EconomicReleaseDto>> GetCachedHistory(IReadOnlyCollection<EconomicEventKeyDto> events);
}
