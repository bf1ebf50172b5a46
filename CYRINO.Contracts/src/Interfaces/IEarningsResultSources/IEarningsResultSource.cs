using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IEarningsResultSources;

/// <summary>One earnings data source for the earnings calendars.</summary>
public interface IEarningsResultSource
{
    /// <summary>
    /// Display name of the source.
    /// </summary>
    string Name { get; }
    /// <summary>
    /// The setting that enables or disables this source.
    /// </summary>
    EarningsDataSource Source { get; }

    /// <summary>Time until this source's next refresh at <paramref name="now"/>. Callers poll on it.</summary>
    TimeSpan GetRefreshInterval(DateTimeOffset now);

    /// <summary>
    /// Fetches the earnings results matching the query.
    /// </summary>
    Task<IReadOnlyList<EarningsResultDto>> GetResultsAsync(EarningsResultQueryDto query, CancellationToken cancellationToken = default);
}
