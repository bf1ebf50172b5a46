using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.ICalendarSources;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.CalendarSources;

/// <summary>
/// Serves economic events day by day from memory and a persistent cache. While the service refuses,
/// it answers from memory and the current week's feed instead.
/// </summary>
public class ForexFactoryCalendarSource : ICalendarSource
{
    private IForexFactoryApiClient forexFactoryApiClient;
    private ICacheManager cacheManager;
    private TimeProvider timeProvider;
    private ILogger<ForexFactoryCalendarSource> logger;
    private const string CacheRequest = "Economic";
    private readonly SemaphoreSlim _gate;
    /// <summary>
    /// Starts as the default date, so the first call always prunes the persistent cache.
    /// </summary>
    private DateOnly _prunedOn;
    private readonly Dictionary<DateOnly, (IReadOnlyList<CalendarEventDto> Events, DateTimeOffset FetchedAt)> _days;
    private DateTimeOffset? _blockedAt;
    private string _blockedMessage;
    private (IReadOnlyList<CalendarEventDto> Events, DateOnly Sunday)? _thisWeek;
    private DateTimeOffset? _thisWeekAskedAt;
    private string? _thisWeekError;

    public ForexFactoryCalendarSource(
        IForexFactoryApiClient forexFactoryApiClient,
        ICacheManager cacheManager,
        TimeProvider timeProvider,
        ILogger<ForexFactoryCalendarSource> logger)
    {
        this.forexFactoryApiClient = forexFactoryApiClient;
        this.cacheManager = cacheManager;
        this.timeProvider = timeProvider;
        this.logger = logger;
        _gate = new SemaphoreSlim(1, 1);
        _days = new Dictionary<DateOnly, (IReadOnlyList<CalendarEventDto> Events, DateTimeOffset FetchedAt)>();
        _blockedMessage = string.Empty;
    }

    public CalendarSource Id => CalendarSource.ForexFactory;

    public string Name => "Forex Factory";

    public bool IsAvailable => true;

    public string UnavailableMessage => string.Empty;

    public async Task<CalendarSourceResultDto> GetEventsAsync(
        CalendarSourceQueryDto query,
        CancellationToken cancellationToken = default)
    {
        // No dates is not a failed request - there is simply nothing to ask for. Neither is a filter that leaves out economic events.
        if (query.Days.Count == 0 || !CalendarHelpers.Matches(CalendarEventKind.Economic, query.Filter))
        {
            return new CalendarSourceResultDto { Status = CalendarStatus.Success };
        }

        await _gate.WaitAsync(cancellationToken);

        try
        {
            var now = timeProvider.GetUtcNow();

            // Days held in memory past their time are dropped.
            foreach (var day in _days.Keys.ToList())
            {
                if (now - _days[day].FetchedAt > CalendarConstants.EventsTtl)
                {
                    _days.Remove(day);
                }
            }

            var today = CalendarHelpers.GetToday(now);

            // The persistent cache is pruned at most once per day, on the first call after the
            // date changes.
            if (_prunedOn != today)
            {
                _prunedOn = today;

                foreach (var day in CalendarHelpers.GetCachePruneDays(today))
                {
                    cacheManager.Remove(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, CacheRequest, day));
                }
            }

            // What still has to be asked. Anything held in memory already is the most recent answer there is.
            var missing = query.Days.Where(x => query.Refresh || !_days.ContainsKey(x)).ToList();

            if (missing.Count > 0)
            {
                var blockedAt = _blockedAt;
                // A refresh ignores the block window and asks the service again.
                var blocked = !query.Refresh && blockedAt.HasValue && now - blockedAt.Value < ForexFactoryConstants.BlockedRetryAfter;

                // Still refused: answer from memory and this week's feed where it can.
                if (blocked)
                {
                    return await FromThisWeekAsync(query, today, cancellationToken);
                }

                // One request spans the first to the last missing date.
                IReadOnlyList<CalendarEventDto> answer;

                try
                {
                    // Missing dates keep the order they had in the query, so the span runs from
                    // the first to the last of them in that order. Dates between them that were
                    // not asked for are fetched but not kept.
                    answer = await forexFactoryApiClient.GetCalendarAsync(
                        missing[0],
                        missing[^1],
                        cancellationToken);
                }
                catch (ForexFactoryServiceException exception) when (exception.IsBlocked)
                {
                    LogHelpers.LogCaught(logger, exception, LogLevel.Warning, nameof(GetEventsAsync));

                    // Refused by the service. Remember when, and answer from this week's feed where it can.
                    _blockedAt = timeProvider.GetUtcNow();
                    _blockedMessage = exception.Message;

                    return await FromThisWeekAsync(query, today, cancellationToken);
                }
                catch (ForexFactoryServiceException exception)
                {
                    LogHelpers.LogCaught(logger, exception, LogLevel.Warning, nameof(GetEventsAsync));

                    return CalendarSourceResultDto.Failure(CalendarStatus.Failure, exception.Message);
                }

                // Any successful answer ends the block.
                _blockedAt = null;

                var fetchedAt = timeProvider.GetUtcNow();

                // Filed by the date each event carries, for every asked date within the span that was fetched.
                foreach (var day in query.Days.Where(x => x >= missing[0] && x <= missing[^1]))
                {
                    // A day with no events is still stored, as an empty list, so it counts as held
                    // and is not fetched again.
                    IReadOnlyList<CalendarEventDto> events = [.. answer.Where(x => x.Date == day)];

                    _days[day] = (events, fetchedAt);

                    cacheManager.Save(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, CacheRequest, day), events.ToList());
                }
            }

            // Every asked day is held here: it was either already in memory or filed by the loop
            // above.
            return new CalendarSourceResultDto
            {
                Status = CalendarStatus.Success,
                Events = query.Days.SelectMany(x => _days[x].Events).ToList()
            };
        }
        finally
        {
            _gate.Release();
        }
    }

    public CalendarSourceResultDto? GetCachedEvents(CalendarSourceQueryDto query)
    {
        // Null means there is no complete cached answer, as opposed to an empty successful one.
        if (cacheManager.IsEnabled(CacheType.CalendarEvents) == false)
        {
            return null;
        }

        if (query.Days.Count == 0 || CalendarHelpers.Matches(CalendarEventKind.Economic, query.Filter) == false)
        {
            return new CalendarSourceResultDto { Status = CalendarStatus.Success };
        }

        var events = new List<CalendarEventDto>();
        DateTimeOffset? fetchedAt = null;

        foreach (var day in query.Days)
        {
            var cached = cacheManager.Get<List<CalendarEventDto>>(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, CacheRequest, day));

            // A date missing from the cache leaves nothing complete to show.
            if (cached == null)
            {
                return null;
            }

            events.AddRange(cached.Value);

            // The oldest time among the days is reported, so the result claims to be only as fresh
            // as its stalest day.
            if (fetchedAt == null || cached.FetchedAt < fetchedAt)
            {
                fetchedAt = cached.FetchedAt;
            }
        }

        return new CalendarSourceResultDto
        {
            Status = CalendarStatus.Success,
            Events = events,
            FetchedAt = fetchedAt
        };
    }

    // While the service refuses, answers from what memory holds and from this week's feed for the dates in this week.
    private async Task<CalendarSourceResultDto> FromThisWeekAsync(
        CalendarSourceQueryDto query,
        DateOnly today,
        CancellationToken cancellationToken)
    {
        // Weeks run Sunday to Saturday. On a Wednesday, Sunday is three days back and Saturday
        // three days ahead.
        var sunday = today.AddDays(-(int)today.DayOfWeek);
        var saturday = sunday.AddDays(6);

        var unheld = query.Days.Where(x => !_days.ContainsKey(x)).ToList();
        var covered = unheld.Where(x => x >= sunday && x <= saturday).ToHashSet();
        var partly = CalendarValidationCodes.BlockedCovering.GetValidationMessage(FormatDay(sunday), FormatDay(saturday));

        // Nothing held and nothing in this week: there is nothing to answer with.
        if (unheld.Count == query.Days.Count && covered.Count == 0)
        {
            return CalendarSourceResultDto.Failure(CalendarStatus.Failure, partly);
        }

        IReadOnlyList<CalendarEventDto> covering = Array.Empty<CalendarEventDto>();

        if (covered.Count > 0)
        {
            var thisWeek = await GetThisWeekAsync(sunday, cancellationToken);

            if (thisWeek == null)
            {
                return CalendarSourceResultDto.Failure(CalendarStatus.Failure,
                    CalendarValidationCodes.BlockedAndNothingHeld.GetValidationMessage(_blockedMessage, _thisWeekError ?? string.Empty));
            }

            // Only the unheld days in this week are taken from the feed. Held days come from
            // memory, so no day appears twice.
            covering = thisWeek.Where(x => covered.Contains(x.Date)).ToList();
        }

        return new CalendarSourceResultDto
        {
            Status = CalendarStatus.Success,
            Events = query.Days.Where(_days.ContainsKey).SelectMany(x => _days[x].Events).Concat(covering).ToList(),
            Warning = covered.Count < unheld.Count
                ? partly
                : covered.Count > 0
                    ? CalendarValidationCodes.BlockedSoOnePlaceOnly.GetValidationMessage()
                    : null
        };
    }

    // Asked for at most once per ThisWeekMinInterval unless that week's answer is not held. A refusal is remembered for
    // that long too, and is not asked again within it.
    private async Task<IReadOnlyList<CalendarEventDto>?> GetThisWeekAsync(
        DateOnly sunday,
        CancellationToken cancellationToken)
    {
        var now = timeProvider.GetUtcNow();

        // Within the interval, the week's answer is reused. An earlier refusal returns nothing
        // without asking again. A held answer for a different week, with no refusal recorded,
        // falls through and asks anew.
        if (_thisWeekAskedAt.HasValue && now - _thisWeekAskedAt.Value < ForexFactoryConstants.ThisWeekMinInterval)
        {
            if (_thisWeek.HasValue && _thisWeek.Value.Sunday == sunday)
            {
                return _thisWeek.Value.Events;
            }

            // Refused within the interval - asking again now would only repeat it.
            if (_thisWeekError != null)
            {
                return null;
            }
        }

        // Set before asking, so a refusal also starts the interval.
        _thisWeekAskedAt = now;

        try
        {
            var events = await forexFactoryApiClient.GetThisWeekAsync(cancellationToken);

            _thisWeek = (events, sunday);
            _thisWeekError = null;

            return events;
        }
        catch (ForexFactoryServiceException exception)
        {
            LogHelpers.LogCaught(logger, exception, LogLevel.Warning, nameof(GetThisWeekAsync));

            // A success clears this error, so a non-null value always means the most recent ask
            // failed.
            _thisWeekError = exception.Message;

            // Whatever was last held for this week may be old, but it is better than nothing at all.
            return _thisWeek?.Sunday == sunday ? _thisWeek.Value.Events : null;
        }
    }

    /// <summary>
    /// The invariant culture keeps day and month names the same whatever the machine's locale.
    /// </summary>
    private static string FormatDay(DateOnly day) => day.ToString("ddd d MMM", System.Globalization.CultureInfo.InvariantCulture);
}
