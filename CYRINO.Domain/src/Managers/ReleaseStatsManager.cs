using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Domain.Managers;


/// <summary>
/// Remembers each release's measurement of an economic event, kept in each release's own slot rather than
/// overwriting one stored value, so the whole history of the event can be read. Measurements are held in
/// memory per symbol and event, loaded once from the cache and pruned against today; a final measurement
/// is written through to the cache straight away so it survives a restart, while an interim one lives only
/// in memory.
/// </summary>
public class ReleaseStatsManager : IReleaseStatsManager
{

    /// <summary>
    /// Manager for caching
    /// </summary>
    private ICacheManager _cacheManager;

    /// <summary>
    /// Provider of the current time — the period pruning measures against
    /// </summary>
    private TimeProvider _timeProvider;

    /// <summary>
    /// Synchronises the manager's internal access
    /// </summary>
    private readonly Lock _lock = new();

    /// <summary>
    /// Economic event unique key and its measured releases, keyed by the release's unique key
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, ReleaseStatsEntryDto>> _events = [];

    /// <summary>
    /// Fires after a release's measurement is saved
    /// </summary>
    public event Action<ReleaseStatsChangedDto>? Changed;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="cacheManager"></param>
    /// <param name="timeProvider"></param>
    public ReleaseStatsManager(ICacheManager cacheManager, TimeProvider timeProvider)
    {
        _cacheManager = cacheManager;
        _timeProvider = timeProvider;
    }


    /// <summary>
    /// Get a specific release's measurement
    /// </summary>
    /// <param name="symbol"></param>
    /// <param name="economicEvent"></param>
    /// <param name="release"></param>
    /// <returns></returns>
    public ReleaseStatsEntryDto? Get(string? symbol, EconomicEventKeyDto economicEvent, EconomicReleaseDto release)
    {
        using (_lock.EnterScope())
        {
            // The release key includes the symbol, so the same release measured for two symbols
            // occupies two slots instead of overwriting one.
            return Load(symbol, economicEvent).GetValueOrDefault(CalendarStatsHelpers.GetKey(symbol, release));
        }
    }

    /// <summary>
    /// Get every release's measurement, newest release first
    /// </summary>
    /// <param name="symbol"></param>
    /// <param name="economicEvent"></param>
    /// <returns></returns>
    public IReadOnlyList<ReleaseStatsEntryDto> GetAll(string? symbol, EconomicEventKeyDto economicEvent)
    {
        using (_lock.EnterScope())
        {
            // Release date orders the history newest first; for two entries with the same release
            // date, the later stats moment comes first.
            return [.. Load(symbol, economicEvent).Values.OrderByDescending(x => x.Release.Date).ThenByDescending(x => x.Stats.Moment)];
        }
    }

    /// <summary>
    /// Save a release's measurement. The final measurement is also written through to the cache straight
    /// away, so a restart does not take a measurement already in hand; an interim one lives only in memory
    /// </summary>
    /// <param name="symbol"></param>
    /// <param name="economicEvent"></param>
    /// <param name="release"></param>
    /// <param name="stats"></param>
    public void Save(string? symbol, EconomicEventKeyDto economicEvent, EconomicReleaseDto release, CalendarEventStatsDto stats)
    {
        using (_lock.EnterScope())
        {
            // Load runs inside the lock, so the check-then-fill of the in-memory map cannot race
            // with another caller and the cache is read at most once per key.
            var events = Load(symbol, economicEvent);
            // Assigning by key replaces an earlier measurement of the same release, so each
            // release holds exactly one entry and a repeated save leaves no duplicates.
            events[CalendarStatsHelpers.GetKey(symbol, release)] = new ReleaseStatsEntryDto
            {
                Release = release,
                Stats = stats,
                MeasuredAt = _timeProvider.GetUtcNow()
            };

            // A measurement still being rewritten stays in memory and dies with the session.
            // A final measurement is written to the cache together with the other final ones.
            if (stats.IsFinal)
            {
                // The whole set of final entries for the event is rewritten under one cache key,
                // not just the new one, so interim entries held in memory never reach the cache.
                _cacheManager.Save(CacheType.ReleaseStats, ReleaseStatsHelpers.GetCacheKey(symbol, economicEvent), events.Values.Where(x => x.Stats.IsFinal).ToList());
            }
        }

        // Raised outside the lock, so a handler that calls back into this manager cannot deadlock
        // or run while the lock is held.
        Changed?.Invoke(new ReleaseStatsChangedDto { Symbol = ReleaseStatsHelpers.NormalizeSymbol(symbol), Event = economicEvent });
    }

    /// <summary>
    /// Get the averages of the event's release measurements
    /// </summary>
    /// <param name="symbol"></param>
    /// <param name="economicEvent"></param>
    /// <returns></returns>
    public CalendarStatsAveragesDto GetAverages(string? symbol, EconomicEventKeyDto economicEvent)
        => CalendarStatsHelpers.GetAverages(GetAll(symbol, economicEvent).Select(x => x.Stats));

    /// <summary>
    /// Load the event's measurements — held in memory, otherwise fetched from the cache once and
    /// pruned against today. An event with nothing cached gets an empty set that is kept in memory
    /// </summary>
    /// <param name="symbol"></param>
    /// <param name="economicEvent"></param>
    /// <returns></returns>
    private Dictionary<string, ReleaseStatsEntryDto> Load(string? symbol, EconomicEventKeyDto economicEvent)
    {
        var cacheKey = ReleaseStatsHelpers.GetCacheKey(symbol, economicEvent);
        if (_events.TryGetValue(cacheKey, out var loaded))
        {
            return loaded;
        }

        // A missing cache entry or a null value both yield an empty list, so an event never seen
        // before still gets a set that is kept and is not fetched again.
        var entries = _cacheManager.Get<List<ReleaseStatsEntryDto>>(CacheType.ReleaseStats, cacheKey)?.Value ?? [];
        var events = new Dictionary<string, ReleaseStatsEntryDto>();
        // Pruning uses today's date from the time provider, so in tests the retained period
        // follows the injected clock.
        foreach (var entry in ReleaseStatsHelpers.Prune(entries, CalendarHelpers.GetToday(_timeProvider.GetUtcNow())))
        {
            events[CalendarStatsHelpers.GetKey(symbol, entry.Release)] = entry;
        }

        // Cached so later calls return this same dictionary, which Save mutates in place.
        _events[cacheKey] = events;
        return events;
    }
}
