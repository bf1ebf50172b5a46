using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Earnings results, with a caller-driven poll cadence.
/// </summary>
public interface IEarningsResultManager
{
    /// <summary>
    /// Results come per request; the manager pushes nothing, so the page must poll.
    /// </summary>
    Task<IReadOnlyList<EarningsResultDto>> GetResultsAsync(GetEarningsResultsRequest request, CancellationToken cancellationToken = default);
    /// <summary>Backs off while the feed isn't fully resolved yet and while the market is closed.</summary>
    TimeSpan GetPollInterval(DateTimeOffset now);
}
