#nullable enable
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.ICalendarSources;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.CalendarSources;

/// <summary>
/// IB Wall Street Horizon corporate events calendar source over the existing
/// connected <see cref="IIbkrApiClient"/> session. Reads the Wall Street Horizon
/// event types, requests each day's events under a filter built from the selected
/// event kinds, keeps the parsed days in memory and in the durable cache under
/// <see cref="CYRINO.Contracts.Enums.CacheType.CalendarEvents"/> (see
/// <see cref="CalendarHelpers.GetCacheKey"/>), and filters the result by the neutral
/// <see cref="CYRINO.Contracts.Enums.CalendarEventKind"/>. Calendar days that reach the
/// request limit of 100 events are reported via
/// <see cref="CalendarSourceResultDto.TruncatedDays"/>.
/// </summary>
public class WshCalendarSource : ICalendarSource
{
    /// <summary>The broker client this source uses for the WSH metadata and event calls.</summary>
    private readonly IIbkrApiClient _ibkrApiClient;

    /// <summary>The cache service this source stores cached WSH results through.</summary>
    private readonly ICacheManager _cacheManager;

    /// <summary>The clock this source stamps day timestamps with (testable).</summary>
    private readonly TimeProvider _timeProvider;

    /// <summary>The logger this source writes to.</summary>
    private readonly ILogger<WshCalendarSource> _logger;

    /// <summary>Serializes event requests so the in-memory days stay consistent across a request.</summary>
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>The day the durable cache was last pruned.</summary>
    private DateOnly _prunedOn;

    /// <summary>The parsed events per (day, event filter), with the time they were fetched.</summary>
    private readonly Dictionary<(DateOnly, string), (IReadOnlyList<CalendarEventDto>, DateTimeOffset)> _days = new();

    /// <summary>
    /// Initializes a new instance of the WshCalendarSource class.
    /// </summary>
    /// <param name="ibkrApiClient">The broker client this source uses for the WSH metadata and event calls.</param>
    /// <param name="cacheManager">The cache service this source stores cached WSH results through.</param>
    /// <param name="timeProvider">The clock this source stamps day timestamps with (testable).</param>
    /// <param name="logger">The logger this source writes to.</param>
    public WshCalendarSource(IIbkrApiClient ibkrApiClient, ICacheManager cacheManager, TimeProvider timeProvider, ILogger<WshCalendarSource> logger)
    {
        _ibkrApiClient = ibkrApiClient;
        _cacheManager = cacheManager;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    /// <summary>The stable identifier this source reports.</summary>
    public CalendarSource Id => CalendarSource.WallStreetHorizon;

    /// <summary>The friendly name this source reports.</summary>
    public string Name => "IB Wall Street Horizon";

    /// <summary>Whether the WSH source is reachable. Detailed broker errors are never surfaced here.</summary>
    public bool IsAvailable => _ibkrApiClient.IsConnected;

    /// <summary>The user message explaining why the WSH source is unavailable.</summary>
    public string UnavailableMessage => ValidationCodes.CalendarValidationCodes.IbkrSourceUnavailable.GetValidationMessage();

    /// <summary>
    /// Reads the WSH event types and the events of every requested day, reusing
    /// days already held in memory unless a refresh is requested, and saving each
    /// fetched day to the durable cache. Broker rejections and request failures
    /// are returned as failed results.
    /// </summary>
    /// <param name="query">The combined normalized calendar query.</param>
    /// <param name="cancellationToken">A token checked before each network call.</param>
    /// <returns>The events of the requested days, or a failed result.</returns>
    public async Task<CalendarSourceResultDto> GetEventsAsync(CalendarSourceQueryDto query, CancellationToken cancellationToken = default)
    {
        // Nothing to fetch when no corporate kind is selected or no day is asked for; this returns
        // before the gate is taken, so no broker call is made.
        if (!query.Filter.HasCorporateEvents() || query.Days.Count == 0)
        {
            return new CalendarSourceResultDto { Status = CalendarStatus.Success };
        }

        // Waiting here can throw on cancellation before the try, so Release in the finally never
        // runs for a wait that did not succeed.
        await _gate.WaitAsync(cancellationToken);

        // One timestamp is used for the whole request, so every day fetched here shares the same
        // fetch time and TTL check.
        var now = _timeProvider.GetUtcNow();

        try
        {
            var metaData = await _ibkrApiClient.GetWshMetaDataAsync(cancellationToken);
            var types = CalendarHelpers.ParseEventTypes(metaData);

            // The request filter is built from the tags of the selected event kinds
            // and is part of the in-memory key, so days fetched under a different
            // selection are never reused.
            var wireFilter = CalendarHelpers.BuildEventFilter(query.Filter.GetRequestTags(types));

            // Held days older than the events TTL are dropped first.
            foreach (var heldKey in _days.Keys.ToList())
            {
                // A held day is dropped only once its age exceeds EventsTtl, so a day exactly
                // EventsTtl old is still reused.
                if (now - _days[heldKey].Item2 > CalendarConstants.EventsTtl)
                {
                    _days.Remove(heldKey);
                }
            }

            var today = CalendarHelpers.GetToday(now);

            // Pruning runs at most once per value returned by GetToday, on the first request that
            // sees a new value; _prunedOn starts at default, so the first request always prunes.
            if (_prunedOn != today)
            {
                _prunedOn = today;
                foreach (var evictedDay in CalendarHelpers.GetCachePruneDays(today))
                {
                    // Keys are removed for every CalendarEventFilter value, because the cache key
                    // embeds the filter and any selection may have been saved on an evicted day.
                    foreach (var eventFilter in Enum.GetValues<CalendarEventFilter>())
                    {
                        _cacheManager.Remove(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, eventFilter.ToString(), evictedDay));
                    }
                }
            }

            var events = new List<CalendarEventDto>();
            var truncatedDays = new HashSet<DateOnly>();

            foreach (var day in query.Days)
            {
                // Refresh bypasses the in-memory days, but the refetched day still replaces the
                // held entry and is saved again to the durable cache.
                if (query.Refresh || !_days.TryGetValue((day, wireFilter), out var held))
                {
                    // Each day is requested alone with a limit of 100, so the limit applies per
                    // calendar day, not to the whole range.
                    var json = await _ibkrApiClient.GetWshEventDataAsync(new WshEventQueryDto { Filter = wireFilter, StartDate = day, EndDate = day, TotalLimit = 100 }, cancellationToken);

                    var parsed = CalendarHelpers.ParseEvents(json, types, day);

                    // Returning here leaves days fetched earlier in this loop held and cached, but
                    // the caller gets no events from this request.
                    if (parsed is null)
                    {
                        // An unreadable body is surfaced instead of a silent empty success.
                        return CalendarSourceResultDto.Failure(CalendarStatus.Failure, ValidationCodes.CalendarValidationCodes.IbkrProviderResponseUnreadable.GetValidationMessage(CalendarHelpers.GetSnippet(json)));
                    }

                    held = (parsed, now);
                    // The held key uses the wire filter, while the durable key below uses
                    // query.Filter.ToString(); GetCachedEvents reads by the latter, so both keys
                    // must stay in step with the same selection.
                    _days[(day, wireFilter)] = held;

                    // A copy is saved as a List so GetCachedEvents can read it back as
                    // List<CalendarEventDto>.
                    _cacheManager.Save(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, query.Filter.ToString(), day), parsed.ToList());
                }

                events.AddRange(held.Item1);

                // Reaching the limit is counted before the Kind filter is applied, so a day can be
                // flagged truncated even when few of its events are returned.
                if (held.Item1.Count >= 100)
                {
                    // The day reached the request limit.
                    truncatedDays.Add(day);
                }
            }

            // The request filter only narrows the wire query; the user's
            // include/exclude semantics stay in the neutral Kind filter.
            return new CalendarSourceResultDto
            {
                Status = CalendarStatus.Success,
                Events = [.. events.Where(heldEvent => heldEvent.Kind.Matches(query.Filter))],
                TruncatedDays = truncatedDays
            };
        }
        catch (BrokerRequestException ex) when (ex.Kind == BrokerErrorKind.Rejected)
        {
            _logger.LogCaught(ex, LogLevel.Warning);

            // A missing error code becomes an empty string so the message formatting always gets a
            // value.
            return CalendarSourceResultDto.Failure(CalendarStatus.DataUnavailable, ValidationCodes.CalendarValidationCodes.IbkrDataUnavailable.GetValidationMessage(ex.ErrorCode ?? string.Empty, ex.Message, "Wall Street Horizon Corporate Event Data"));
        }
        catch (BrokerRequestException ex) when (!BrokerErrorHelpers.IsNotConnected(ex))
        {
            _logger.LogCaught(ex, LogLevel.Warning);

            return CalendarSourceResultDto.Failure(CalendarStatus.RequestFailed, ValidationCodes.CalendarValidationCodes.IbkrRequestFailed.GetValidationMessage(ex.ErrorCode ?? string.Empty, ex.Message));
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The cached WSH result for the query when every requested day is in the
    /// durable cache under the query's event selection. Never a partial one; null
    /// when caching is off or any day is missing. The result's FetchedAt is the
    /// oldest contributing day's fetch time.
    /// </summary>
    /// <param name="query">The combined normalized calendar query.</param>
    /// <returns>The cached result, or null.</returns>
    public CalendarSourceResultDto? GetCachedEvents(CalendarSourceQueryDto query)
    {
        // With caching off, null sends the caller to GetEventsAsync rather than reporting an empty
        // result.
        if (!_cacheManager.IsEnabled(CacheType.CalendarEvents))
        {
            return null;
        }

        // This mirrors the early exit in GetEventsAsync, so an empty selection is served without
        // touching the cache.
        if (!query.Filter.HasCorporateEvents() || query.Days.Count == 0)
        {
            return new CalendarSourceResultDto { Status = CalendarStatus.Success };
        }

        var events = new List<CalendarEventDto>();
        var truncatedDays = new HashSet<DateOnly>();
        DateTimeOffset? fetchedAt = null;

        foreach (var day in query.Days)
        {
            var cached = _cacheManager.Get<List<CalendarEventDto>>(CacheType.CalendarEvents, CalendarHelpers.GetCacheKey(Id, query.Filter.ToString(), day));

            if (cached is null)
            {
                // Any missing day voids the whole result; a partial answer is never returned.
                return null;
            }

            events.AddRange(cached.Value);

            // The truncation rule is the same as for fetched days: 100 or more stored events for
            // one day.
            if (cached.Value.Count >= 100)
            {
                truncatedDays.Add(day);
            }

            // The oldest day's fetch time wins; for days fetched at 09:00 and 11:00, FetchedAt is
            // 09:00, so staleness is judged by the least recent data.
            if (fetchedAt is null || cached.FetchedAt < fetchedAt)
            {
                fetchedAt = cached.FetchedAt;
            }
        }

        return new CalendarSourceResultDto
        {
            Status = CalendarStatus.Success,
            Events = [.. events.Where(cachedEvent => cachedEvent.Kind.Matches(query.Filter))],
            TruncatedDays = truncatedDays,
            FetchedAt = fetchedAt
        };
    }
}
