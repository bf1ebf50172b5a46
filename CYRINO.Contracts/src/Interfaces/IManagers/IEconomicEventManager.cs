using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Requests.Calendar;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// A streamed manager: each element is a progress snapshot, not a single release.
/// </summary>
public interface IEconomicEventManager
{
    /// <summary>
    /// Forecast-bearing releases. <see cref="EconomicReleasesProgressDto.Partial"/> lets
    /// the page paint the Forecast column while the Actual column is still filling.
    /// </summary>
    IAsyncEnumerable<EconomicReleasesProgressDto> GetReleasesAsync(GetEconomicReleasesRequest request, CancellationToken cancellationToken = default);
}
