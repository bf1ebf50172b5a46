/*
 * Supplies calendar events for a set of days by making one Nasdaq API request per
 * calendar-and-date pair derived from the query's days and filter. GetEventsAsync runs under a
 * single-slot gate. It first expires in-memory answers older than the events TTL and, once per
 * day, removes persistent cache entries for the prune days. It then serves each pair from memory
 * or the API. Fresh results go both into the in-memory dictionary and into the cache manager,
 * under the key scheme that GetCachedEvents reads back without any network call.
 */
using IApiClients = CYRINO.Contracts.Interfaces.IApiClients;
using IManagers = CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.ICalendarSources;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Constants;

namespace CYRINO.Domain.CalendarSources;

public class NasdaqCalendarSource : ICalendarSource
{

    private readonly IApiClients.INasdaqApiClient nasdaqApiClient;
    private readonly IManagers.ICacheManager cacheManager;
    private readonly TimeProvider timeProvider;
    private readonly ILogger<NasdaqCalendarSource> logger;

    /// Serializes refreshes so concurrent callers cannot issue the same finite fetches twice.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// The UTC day on which the answer cache was last swept for expired entries.
    private DateOnly _prunedOn;

    /// Answer memory, keyed by calendar and the specific day it describes.
    private readonly Dictionary<(NasdaqCalendar Calendar, DateOnly Date), (IReadOnlyList<CalendarEventDto> Events, DateTimeOffset FetchedAt)> _answers = new();

    public NasdaqCalendarSource(IApiClients.INasdaqApiClient nasdaqApiClient, IManagers.ICacheManager cacheManager,
                                  TimeProvider timeProvider, ILogger<NasdaqCalendarSource> logger)
    {
        this.nasdaqApiClient = nasdaqApiClient;
        this.cacheManager = cacheManager;
        this.timeProvider = timeProvider;
        this.logger = logger;
    }

    public CalendarSource Id => CalendarSource.Nasdaq;
    public string Name => "Nasdaq";

    public bool IsAvailable => true;
    public string UnavailableMessage => string.Empty;

    public async Task<CalendarSourceResultDto> GetEventsAsync(CalendarSourceQueryDto query, CancellationToken cancellationToken = default)
    {
        // WaitAsync sits outside the try so that a cancelled wait never releases a slot it did not
        // take.
        await _gate.WaitAsync(cancellationToken);
        try
        {
            var now = timeProvider.GetUtcNow();
            // The keys are copied to a list first, because removing entries from a dictionary
            // while enumerating its live key collection throws.
            foreach (var key in _answers.Keys.ToList())
            {
                if (now - _answers[key].FetchedAt > CalendarConstants.EventsTtl)
                    _answers.Remove(key);
            }

            var today = CalendarHelpers.GetToday(now);
            // _prunedOn starts at DateOnly's default, so the first call always performs the sweep;
            // later calls skip it until GetToday returns a different day.
            if (_prunedOn != today)
            {
                _prunedOn = today;
                foreach (var expired in CalendarHelpers.GetCachePruneDays(today))
                {
                    foreach (var calendar in Enum.GetValues<NasdaqCalendar>())
                        cacheManager.Remove(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, calendar.ToString(), expired));
                }
            }

            var days = query.Days.ToHashSet();
            var fetched = new List<CalendarEventDto>();

            foreach (var (calendar, date) in CalendarHelpers.GetNasdaqRequests(query.Days, query.Filter))
            {
                // Refresh bypasses memory for every pair, but the stored answer and cache entry
                // are still overwritten below.
                if (!query.Refresh && _answers.TryGetValue((calendar, date), out var remembered))
                {
                    // Only events whose Date is among the queried days are added, since a pair's
                    // stored list is saved without this narrowing.
                    fetched.AddRange(remembered.Events.Where(x => days.Contains(x.Date)));
                    continue;
                }

                IReadOnlyList<CalendarEventDto> events;
                try
                {
                    events = await nasdaqApiClient.GetCalendarAsync(calendar, date, cancellationToken);
                }
                catch (NasdaqServiceException ex)
                {
                    // Service-side failure only (down / throttled); any other exception propagates.
                    logger.LogCaught(ex, LogLevel.Warning, nameof(GetEventsAsync));
                    // Returning here discards events gathered earlier in this call, although pairs
                    // already fetched stay in memory and in the cache.
                    return CalendarSourceResultDto.Failure(CalendarStatus.Failure, ex.Message);
                }

                // The timestamp is taken after the request completes, so the TTL sweep counts from
                // arrival rather than from the start of the call.
                _answers[(calendar, date)] = (events, timeProvider.GetUtcNow());
                cacheManager.Save(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, calendar.ToString(), date), events.ToList());
                fetched.AddRange(events.Where(x => days.Contains(x.Date)));
            }

            return new CalendarSourceResultDto
            {
                Status = CalendarStatus.Success,
                Events = [.. fetched.Where(x => CalendarHelpers.Matches(x.Kind, query.Filter))]
            };
        }
        finally
        {
            _gate.Release();
        }
    }

    public CalendarSourceResultDto? GetCachedEvents(CalendarSourceQueryDto query)
    {
        if (!cacheManager.IsEnabled(CacheType.CalendarEvents))
            return null;

        var days = query.Days.ToHashSet();
        var events = new List<CalendarEventDto>();
        DateTimeOffset? fetchedAt = null;

        // The result is all-or-nothing: a single missing pair makes the whole result null, so
        // callers never get a partial set. A query producing no pairs yields an empty success with
        // a null FetchedAt.
        foreach (var (calendar, date) in CalendarHelpers.GetNasdaqRequests(query.Days, query.Filter))
        {
            var cached = cacheManager.Get<List<CalendarEventDto>>(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, calendar.ToString(), date));
            if (cached is null)
                return null;

            events.AddRange(cached.Value.Where(x => days.Contains(x.Date)));

            // FetchedAt reports the oldest entry used; pairs cached at 09:00 and 10:30 yield
            // 09:00.
            if (fetchedAt is null || cached.FetchedAt < fetchedAt)
                fetchedAt = cached.FetchedAt;
        }

        return new CalendarSourceResultDto
        {
            Status = CalendarStatus.Success,
            Events = [.. events.Where(x => CalendarHelpers.Matches(x.Kind, query.Filter))],
            FetchedAt = fetchedAt
        };
    }
}
