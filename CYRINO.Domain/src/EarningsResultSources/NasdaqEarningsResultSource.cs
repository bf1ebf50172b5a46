/*
 * Serves earnings results for one date from the Nasdaq EPS calendar, keeping only entries that
 * carry an actual EPS and caching each date's list with its fetch time. Future dates return an
 * empty list without any call. Today's cached list expires after the Nasdaq refresh interval, and
 * a past day's list after PastDayTtl. A single-slot semaphore makes the cache check, the API call
 * and the cache write one step, so concurrent callers for the same date wait and then read the
 * stored list instead of fetching again.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IEarningsResultSources;

namespace CYRINO.Domain.EarningsResultSources
{
    public class NasdaqEarningsResultSource : IEarningsResultSource
    {
        public NasdaqEarningsResultSource(INasdaqApiClient nasdaqApiClient, TimeProvider timeProvider)
        {
            _nasdaqApiClient = nasdaqApiClient;
            _timeProvider = timeProvider;
        }

        public string Name => "Nasdaq";
        public EarningsDataSource Source => EarningsDataSource.NasdaqResults;

        public TimeSpan GetRefreshInterval(DateTimeOffset now) => EarningsResultConstants.NasdaqInterval;


        public async Task<IReadOnlyList<EarningsResultDto>> GetResultsAsync(EarningsResultQueryDto query, CancellationToken cancellationToken = default)
        {
            DateTimeOffset now = _timeProvider.GetUtcNow();
            DateOnly today = CalendarHelpers.GetToday(now);

            // A date after today never reaches the API or the cache.
            if (query.Date > today)
                return Array.Empty<EarningsResultDto>();

            await _gate.WaitAsync(cancellationToken);

            try
            {
                // Only today's entry uses the shorter live interval; any earlier date uses
                // PastDayTtl.
                TimeSpan ttl = query.Date == today ? GetRefreshInterval(now) : EarningsResultConstants.PastDayTtl;

                // Refresh skips the cached list but the new list is still stored. The age is
                // measured from `now`, which was read before waiting on the gate, so time spent
                // waiting is not counted.
                if (!query.Refresh && _answers.TryGetValue(query.Date, out (IReadOnlyList<EarningsResultDto> Results, DateTimeOffset FetchedAt) cached) && now - cached.FetchedAt < ttl)
                    return cached.Results;

                IReadOnlyList<CalendarEventDto> events = await _nasdaqApiClient.GetCalendarAsync(NasdaqCalendar.Eps, query.Date, cancellationToken);

                // Calendar entries with a null EpsActual are dropped, so an empty list is a valid
                // answer and is cached like any other.
                IReadOnlyList<EarningsResultDto> results = [.. events
                    .Where(x => x.EpsActual != null)
                    .Select(x => new EarningsResultDto
                    {
                        Symbol = x.Symbol,
                        Date = x.Date,
                        EpsActual = x.EpsActual,
                        EpsSurprisePercent = x.EpsSurprisePercent,
                        Source = Name
                    })];

                // The clock is read again after the call, so the TTL counts from when the data
                // arrived rather than from when the request started.
                _answers[query.Date] = (results, _timeProvider.GetUtcNow());

                return results;
            }
            finally
            {
                // Released in finally so a failed or cancelled API call does not leave the gate
                // held. WaitAsync sits outside the try, so a wait cancelled before entry never
                // releases.
                _gate.Release();
            }
        }


        private readonly INasdaqApiClient _nasdaqApiClient;
        private readonly TimeProvider _timeProvider;
        private readonly SemaphoreSlim _gate = new(1, 1);
        private readonly Dictionary<DateOnly, (IReadOnlyList<EarningsResultDto> Results, DateTimeOffset FetchedAt)> _answers = new();
    }
}
