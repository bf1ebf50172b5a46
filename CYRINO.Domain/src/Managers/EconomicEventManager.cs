using System.Runtime.CompilerServices;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Fills the chart's economic calendar track. One Nasdaq economic calendar request
/// gives that day's releases, so every trading day is asked straight away. Each trading
/// day's releases are kept (memory and, once it has passed, the cache) so a different
/// range repeats no Nasdaq call; today and the days around it are the only ones that
/// ask Nasdaq again, once their time to live has passed.
/// </summary>
public class EconomicEventManager : IEconomicEventManager
{
    #region Private Variables

    private readonly INasdaqApiClient _nasdaqApiClient;
    private readonly ICacheManager _cacheManager;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<EconomicEventManager> _logger;
    private readonly Lock _lock = new();
    // The kept releases of a day and when they were fetched; the stamp decides whether
    // an entry still counts as settled.
    private readonly Dictionary<DateOnly, (List<EconomicReleaseDto> Releases, DateTimeOffset FetchedAt)> _days = new();
    // One Nasdaq request per uncached day: a second caller of the same day waits for
    // the request already under way instead of starting its own.
    private readonly Dictionary<DateOnly, Task<List<EconomicReleaseDto>>> _fetching = new();

    #endregion

    #region Constructors

    public EconomicEventManager(INasdaqApiClient nasdaqApiClient, ICacheManager cacheManager,
        TimeProvider timeProvider, ILogger<EconomicEventManager> logger)
    {
        _nasdaqApiClient = nasdaqApiClient;
        _cacheManager = cacheManager;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    #endregion

    #region Public Methods

    /// <inheritdoc />
    public async IAsyncEnumerable<EconomicReleasesProgressDto> GetReleasesAsync(
        GetEconomicReleasesRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        request.Validate();

        var days = ChartEconomicEventHelpers.GetDays(request.From, request.To);
        var releases = new List<EconomicReleaseDto>();
        DateOnly? reachedDay = null;

        for (var i = 0; i < days.Count; i++)
        {
            // Checked before each day, so a cancelled request stops before it can start another
            // Nasdaq call.
            cancellationToken.ThrowIfCancellationRequested();
            var day = days[i];
            var kept = GetKept(day);
            var complete = false;
            string? error = null;

            if (kept == null)
            {
                try
                {
                    // WaitAsync only stops this caller waiting; the shared fetch keeps running and
                    // still fills memory and cache for others.
                    kept = await Fetch(day).WaitAsync(cancellationToken);
                    complete = true;
                }
                catch (NasdaqServiceException ex)
                {
                    LogHelpers.LogCaught(_logger, ex, LogLevel.Warning, nameof(GetReleasesAsync));
                    error = ex.Message;
                }
            }

            if (kept != null)
            {
                reachedDay = day;
                // An empty country means all countries; otherwise the match is exact and
                // case-sensitive.
                releases.AddRange(request.Country.Length == 0
                    ? kept
                    : kept.Where(x => string.Equals(x.Country, request.Country, StringComparison.Ordinal)));
            }

            var isLast = i == days.Count - 1;
            // Days served from memory or cache produce no update of their own; their releases ride
            // along with the next fetched day, the error, or the last day.
            if (!complete && error == null && !isLast)
                continue;

            yield return new EconomicReleasesProgressDto
            {
                Releases = [.. releases],
                ReachedDay = reachedDay,
                IsComplete = isLast || error != null,
                Error = error
            };
            // Each update carries only releases gathered since the previous one, so the receiver
            // must append rather than replace.
            releases.Clear();
            if (error != null)
                yield break;
        }
    }

    #endregion

    #region Private Methods

    // The kept releases of a day, or null when the day must go to Nasdaq. A day that
    // has passed is served from the cache for as long as its stamp says it is settled;
    // today and the days around it are kept in memory and asked again once their time
    // to live since the request that filled them has passed.
    private List<EconomicReleaseDto>? GetKept(DateOnly day)
    {
        var now = _timeProvider.GetUtcNow();
        var settled = EconomicHistoryHelpers.IsSettled(day, CalendarHelpers.GetToday(now));

        lock (_lock)
        {
            if (_days.TryGetValue(day, out var memory))
            {
                // A settled day counts from memory only if it was already settled when fetched and
                // does not need a refetch; an unsettled day lasts only the unsettled time to live.
                if (settled
                    ? EconomicHistoryHelpers.IsSettled(day, CalendarHelpers.GetToday(memory.FetchedAt))
                        && !EconomicHistoryHelpers.NeedsRefetch(memory.FetchedAt, now)
                    : now - memory.FetchedAt < ChartEconomicEventConstants.UnsettledTtl)
                {
                    return memory.Releases;
                }
            }
        }

        // Unsettled days are never read from the cache, because FetchDayAsync saves only settled
        // days.
        if (!settled)
            return null;

        var cached = _cacheManager.Get<List<EconomicReleaseDto>>(CacheType.EconomicCalendar,
            EconomicHistoryHelpers.GetCacheKey(day));
        if (cached == null || EconomicHistoryHelpers.NeedsRefetch(cached.FetchedAt, now))
            return null;

        var kept = EconomicHistoryHelpers.WithFetchedAt(cached.Value, cached.FetchedAt);
        // A cache hit is copied into memory, so later calls for the day skip the cache read.
        lock (_lock)
            _days[day] = (kept, cached.FetchedAt);
        return kept;
    }

    // Starts one Nasdaq request per day at a time and shares its result with anyone who
    // asks for the same day meanwhile.
    private Task<List<EconomicReleaseDto>> Fetch(DateOnly day)
    {
        lock (_lock)
        {
            if (_fetching.TryGetValue(day, out var running))
                return running;

            var task = FetchDayAsync(day);
            // A task that finished synchronously is not stored, because its finally block already
            // ran and nothing would remove the entry.
            if (!task.IsCompleted)
                _fetching[day] = task;
            return task;
        }
    }

    // Asks Nasdaq for one day, keeps the releases in memory and, once the day has
    // passed, saves them so the next call with this day reads the cache.
    private async Task<List<EconomicReleaseDto>> FetchDayAsync(DateOnly day)
    {
        try
        {
            var events = await _nasdaqApiClient.GetCalendarAsync(NasdaqCalendar.Economic, day);
            var now = _timeProvider.GetUtcNow();
            var releases = EconomicHistoryHelpers.ToReleases(events, now);

            lock (_lock)
                _days[day] = (releases, now);
            // The settled check uses the fetch time, so a day that settles after this point stays
            // memory-only until fetched again.
            if (EconomicHistoryHelpers.IsSettled(day, CalendarHelpers.GetToday(now)))
                _cacheManager.Save(CacheType.EconomicCalendar, EconomicHistoryHelpers.GetCacheKey(day), releases);
            return releases;
        }
        finally
        {
            // Removed even on failure, so the next caller retries instead of reusing the faulted
            // task.
            lock (_lock)
                _fetching.Remove(day);
        }
    }

    #endregion
}
