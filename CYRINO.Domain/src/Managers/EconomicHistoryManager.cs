/*
 * Builds the release history of one economic event from a per-day economic calendar, using the
 * EconomicCalendar cache keyed by each day's cache key as shared state between all three public
 * methods. GetHistoryAsync streams progress while walking days, reading fresh cached entries for
 * settled days and fetching the rest, and it can widen its range to 1095 days. PrefillAsync fills
 * stale or absent settled days of the past 365 in the background, and GetCachedHistory answers
 * purely from the cache. The first two prune old day entries before doing anything else.
 */
using System.Runtime.CompilerServices;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class EconomicHistoryManager : IEconomicHistoryManager
{
    private readonly INasdaqApiClient                       _nasdaqApiClient;
    private readonly ICacheManager                          _cacheManager;
    private readonly TimeProvider                           _timeProvider;
    private readonly ILogger<EconomicHistoryManager>        _logger;

    public EconomicHistoryManager(INasdaqApiClient          nasdaqApiClient,
                                  ICacheManager             cacheManager,
                                  TimeProvider              timeProvider,
                                  ILogger<EconomicHistoryManager> logger)
    {
        _nasdaqApiClient    = nasdaqApiClient;
        _cacheManager       = cacheManager;
        _timeProvider       = timeProvider;
        _logger             = logger;
    }

    public async IAsyncEnumerable<EconomicHistoryProgressDto> GetHistoryAsync(GetEconomicHistoryRequest request,
                                                                              [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Runs before the cache is touched.
        request.Validate();

        DateTimeOffset          now     = _timeProvider.GetUtcNow();
        DateOnly                today   = now.GetToday();
        foreach (DateOnly day in today.GetPruneDays())
            _cacheManager.Remove(CacheType.EconomicCalendar, day.GetCacheKey());
        IReadOnlyList<DateOnly> days    = today.GetDays(request.LookbackDays);
        List<EconomicReleaseDto> releases   = [];
        TradingScheduleDto      schedule    = request.TradingHours ?? ReleaseStatsHelpers.GetFallbackSchedule();
        // Holds distinct keys of matching releases whose time falls inside the trading schedule;
        // its count drives both range extension and early completion.
        HashSet<string>         daysWithHours = new ();
        bool                    isExtended  = false;
        int                     daysCached  = 0;
        int                     daysFetched = 0;

        for (int i = 0; i < days.Count; ++i)
        {
            cancellationToken.ThrowIfCancellationRequested();
            DateOnly day = days[i];
            string key          = day.GetCacheKey();
            bool isSettled      = day.IsSettled(today);

            List<EconomicReleaseDto>? dayReleases = null;
            // Only settled days are read from the cache, so an unsettled day is always fetched
            // again.
            if (isSettled)
            {
                CachedDto<List<EconomicReleaseDto>>? cached = _cacheManager.Get<List<EconomicReleaseDto>>(CacheType.EconomicCalendar, key);
                // A stale entry is ignored here and falls through to a fresh fetch.
                if (cached != null && !cached.FetchedAt.NeedsRefetch(now))
                    dayReleases = cached.Value.WithFetchedAt(cached.FetchedAt);
            }

            string? error = null;
            bool isCached       = dayReleases != null;
            if (!isCached)
            {
                try
                {
                    // Only NasdaqServiceException is caught; any other failure or cancellation
                    // ends the enumeration.
                    IReadOnlyList<CalendarEventDto> events = await _nasdaqApiClient.GetCalendarAsync(NasdaqCalendar.Economic, day, cancellationToken);
                    dayReleases = events.ToReleases(_timeProvider.GetUtcNow());
                }
                catch (NasdaqServiceException ex)
                {
                    _logger.LogCaught(ex, LogLevel.Warning);
                    error           = ex.Message;
                }

                // A null result means the fetch failed, so the day counts as neither fetched nor
                // cached.
                if (dayReleases != null)
                {
                    ++daysFetched;
                    // Unsettled days are never saved, so their contents are not frozen in the
                    // cache.
                    if (isSettled)
                        _cacheManager.Save(CacheType.EconomicCalendar, key, dayReleases);
                }
            }
            else
                ++daysCached;

            // A failed day contributes no releases.
            List<EconomicReleaseDto> eventReleases = [..(dayReleases ?? []).Where(x => x.IsSameEvent(request.Country, request.Name))];
            releases.AddRange(eventReleases);
            foreach (EconomicReleaseDto release in eventReleases)
            {
                if (release.GetReleaseTime() is DateTimeOffset time && !schedule.IsOutsideHours(time))
                    daysWithHours.Add(CalendarStatsHelpers.GetKey(string.Empty, release));
            }

            // Extension happens at most once, at the last day of the requested range and only
            // without an error; the loop then goes on from the next index of the new list.
            if (i == days.Count - 1 && error == null && !isExtended && EconomicHistoryHelpers.ShouldLookFurther(daysWithHours.Count, days.Count - 1))
            {
                isExtended              = true;
                days                    = today.GetDays(1095);
            }
            // Evaluated after a possible extension, so the end-of-list test uses the new length;
            // an extended run also stops as soon as 10 distinct in-hours keys are found.
            bool isComplete         = i == days.Count - 1 || (isExtended && daysWithHours.Count >= 10);

            // Batches runs of cached days: daysCached is counted before this test, so with 40
            // cached days in a row the first yield comes on the 31st, and fetched days always
            // yield.
            if (isCached && !isComplete && daysCached < 31)
                continue;

            // On error the failed day is not counted: an error at i = 4 gives DaysDone 4 and
            // ReachedDay days[3].
            yield return new EconomicHistoryProgressDto
            {
                Releases            = [..releases],
                FirstDay            = days[0],
                LastDay             = isComplete && error == null ? day : (days[^1]),
                IsExtended          = isExtended,
                ReachedDay          = error == null ? day : days[Math.Max(0, i - 1)],
                DaysDone            = error == null ? i + 1 : i,
                DaysTotal           = days.Count,
                DaysFetched         = daysFetched,
                IsComplete          = isComplete || error != null,
                Error               = error
            };
            // Releases was copied into the yielded item, so clearing makes each yield carry only
            // releases found since the previous one.
            releases.Clear();
            daysCached              = 0;
            if (error != null || isComplete)
                break;
        }
    }

    /// <summary>
    /// Returns early with IsDisabled when the cache is off, fetching nothing.
    /// </summary>
    public async Task<EconomicPrefillResultDto> PrefillAsync(CancellationToken cancellationToken = default)
    {
        EconomicPrefillResultDto        result  = new();
        if (!_cacheManager.IsEnabled(CacheType.EconomicCalendar))
        {
            result.IsDisabled   = true;
            return result;
        }

        DateTimeOffset                  now     = _timeProvider.GetUtcNow();
        DateOnly                        today   = now.GetToday();
        foreach (DateOnly day in today.GetPruneDays())
            _cacheManager.Remove(CacheType.EconomicCalendar, day.GetCacheKey());

        // The missing list is computed once; entries saved later are caught by the recheck inside
        // the loop.
        List<DateOnly> missing              = [..today.GetDays(365).Where(x => x.IsSettled(today))
                                                                   .Where(x => { var cached = _cacheManager.Get<List<EconomicReleaseDto>>(CacheType.EconomicCalendar, x.GetCacheKey());
                                                                                 return cached == null || cached.FetchedAt.NeedsRefetch(now); })];
        result.DaysMissing                  = missing.Count;
        foreach (DateOnly day in missing)
        {
            string                      key     = day.GetCacheKey();
            // Retries the same day until it is saved, found fresh or the run ends; the enabled
            // check on each pass lets a disabled cache stop the run midway.
            while (true)
            {
                if (!_cacheManager.IsEnabled(CacheType.EconomicCalendar))
                {
                    result.IsDisabled           = true;
                    return result;
                }

                // Never overwrite a fresh entry.
                CachedDto<List<EconomicReleaseDto>>? current = _cacheManager.Get<List<EconomicReleaseDto>>(CacheType.EconomicCalendar, key);
                // GetHistoryAsync may have saved this day after the missing list was built.
                if (current != null && !current.FetchedAt.NeedsRefetch(now))
                    break;

                IReadOnlyList<CalendarEventDto>?    events;
                try
                {
                    // A null result counts as giving way and the same day is tried again, while a
                    // service error ends the whole prefill.
                    events      = await _nasdaqApiClient.GetCalendarInBackgroundAsync(NasdaqCalendar.Economic, day, cancellationToken);
                }
                catch (NasdaqServiceException ex)
                {
                    _logger.LogCaught(ex, LogLevel.Warning);
                    result.Error            = ex.Message;
                    return result;
                }

                if (events != null)
                {
                    _cacheManager.Save(CacheType.EconomicCalendar, key, events.ToReleases(_timeProvider.GetUtcNow()));
                    ++result.DaysFetched;
                    break;
                }

                ++result.GaveWay;
            }
        }

        return result;
    }

    /// <summary>
    /// Reads only the cache: it never fetches and never prunes.
    /// </summary>
    public IReadOnlyDictionary<EconomicEventKeyDto, IReadOnlyList<EconomicReleaseDto>> GetCachedHistory(IReadOnlyCollection<EconomicEventKeyDto> events)
    {
        Dictionary<EconomicEventKeyDto,
                   List<EconomicReleaseDto>>        result  = [];
        HashSet<EconomicEventKeyDto>                wanted  = [..events];
        // Empty input returns an empty dictionary without scanning the cache.
        if (wanted.Count == 0)
            return result.ToDictionary(x => x.Key, x => (IReadOnlyList<EconomicReleaseDto>)x.Value);

        DateTimeOffset                              now     = _timeProvider.GetUtcNow();
        DateOnly                                    today   = now.GetToday();
        // Scans settled days of the past 1095, skipping absent or stale entries.
        foreach (DateOnly day in today.GetDays(1095).Where(x => x.IsSettled(today)))
        {
            CachedDto<List<EconomicReleaseDto>>? cached = _cacheManager.Get<List<EconomicReleaseDto>>(CacheType.EconomicCalendar, day.GetCacheKey());
            if (cached == null || cached.FetchedAt.NeedsRefetch(now))
                continue;

            foreach (EconomicReleaseDto release in cached.Value.WithFetchedAt(cached.FetchedAt))
            {
                // A release matches only when its Country and Name form a key equal to a requested
                // one under the key type's equality.
                EconomicEventKeyDto     key     = new(release.Country, release.Name);
                if (!wanted.Contains(key))
                    continue;
                if (!result.TryGetValue(key, out List<EconomicReleaseDto>? items))
                    result[key] = items = [];
                items.Add(release);
            }
        }
        // Requested events with no cached releases are absent from the result rather than mapped
        // to empty lists.
        return result.ToDictionary(x => x.Key, x => (IReadOnlyList<EconomicReleaseDto>)x.Value);
    }
}
