/*
 * Keeps a day-partitioned archive of news headlines and articles on top of a repository, with
 * in-memory caches guarded by one lock. Added headlines are deduplicated per UTC day by key,
 * written to the repository grouped by day, and reported to HeadlinesAdded subscribers after the
 * lock is released. Queries walk stored days newest first, using per-day symbol and provider
 * summaries to skip whole days, then filter and page the headlines. Per-day key sets, recent
 * headline lists and summaries are filled lazily by GetDay and kept in step by Add, ApplyRetention
 * and Clear. IO and access errors are logged and turned into empty or default results.
 */
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using DrabeTia.Mapper.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <inheritdoc/>
public class NewsArchiveManager(INewsArchiveRepository repository, ISettingsManager settingsManager, TimeProvider timeProvider,
    ILogger<NewsArchiveManager> logger) : INewsArchiveManager
{
    private readonly INewsArchiveRepository _repository = repository;
    private readonly ISettingsManager _settingsManager = settingsManager;
    private readonly TimeProvider _timeProvider = timeProvider;
    private readonly ILogger<NewsArchiveManager> _logger = logger;
    private readonly Lock _lock = new();
    /// <summary>
    /// Per-day sets of headline keys used to reject duplicates, built from the day's stored
    /// headlines the first time Add touches that day.
    /// </summary>
    private readonly Dictionary<DateOnly, HashSet<string>> _keys = [];
    /// <summary>
    /// Headline lists for recent days only; Add appends to them in place so reads see new items
    /// without going back to the repository.
    /// </summary>
    private readonly Dictionary<DateOnly, List<NewsHeadlineDto>> _days = [];
    /// <summary>
    /// Per-day index of the symbols and provider keys found in that day's headlines, which lets
    /// GetHeadlines skip days; GetDay rebuilds it on every repository read.
    /// </summary>
    private readonly Dictionary<DateOnly, (HashSet<string> Symbols, HashSet<string> ProviderKeys)> _summaries = [];

    /// <inheritdoc/>
    public event Action<IReadOnlyList<NewsHeadlineDto>>? HeadlinesAdded;

    /// <inheritdoc/>
    public IReadOnlyList<NewsHeadlineDto> Add(IEnumerable<NewsHeadlineDto> headlines)
    {
        var added = new List<NewsHeadlineDto>();
        var byDay = new Dictionary<DateOnly, List<NewsHeadlineEntity>>();

        using (_lock.EnterScope())
        {
            foreach (var headline in headlines)
            {
                // Headlines are bucketed by the UTC date of Time, so a 23:30 headline at offset
                // -05:00 lands on the next UTC day.
                var day = DateOnly.FromDateTime(headline.Time.UtcDateTime);

                // GetKeys loads the day's stored keys first, so a key already archived, or
                // repeated within this batch, makes Add return false and the headline is skipped.
                // Loading may also fill _days and _summaries for this day, which is why both are
                // updated below.
                if (!GetKeys(day).Add(headline.GetKey()))
                {
                    continue;
                }

                added.Add(headline);

                if (!byDay.TryGetValue(day, out var entries))
                {
                    byDay[day] = entries = [];
                }

                entries.Add(headline.ToMapped<NewsHeadlineEntity>());

                // Only days already cached are extended; an uncached day will pick this headline
                // up from the repository after the append below.
                if (_days.TryGetValue(day, out var cached))
                {
                    cached.Add(headline);
                }

                if (_summaries.TryGetValue(day, out var summary))
                {
                    NewsHelpers.AddToIndex(summary.Symbols, summary.ProviderKeys, headline);
                }
            }

            try
            {
                // One append per distinct day, done inside the lock so no other call sees the
                // caches and files out of step.
                foreach (var (day, entries) in byDay)
                {
                    _repository.AppendHeadlines(day, entries);
                }
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                _logger.LogCaught(error, member: nameof(Add));
            }
        }

        // Handlers run after the lock is released, and an exception from one is logged so the
        // added list is still returned.
        if (added.Count > 0)
        {
            try
            {
                HeadlinesAdded?.Invoke(added);
            }
            catch (Exception error)
            {
                _logger.LogCaught(error, member: nameof(Add));
            }
        }

        return added;
    }

    /// <inheritdoc/>
    public NewsHeadlinesPageDto GetHeadlines(NewsArchiveQueryDto query)
    {
        // The symbol is converted to feed form so it compares with the summary symbols and with
        // IsAbout.
        var symbol = string.IsNullOrEmpty(query.Symbol)
            ? null
            : NewsFeedHelpers.ToFeedSymbol(query.Symbol);
        var results = new List<NewsHeadlineDto>();

        using (_lock.EnterScope())
        {
            IReadOnlyList<DateOnly> days;

            try
            {
                days = _repository.GetDays();
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                _logger.LogCaught(error, member: nameof(GetHeadlines));
                return new NewsHeadlinesPageDto();
            }

            // Before is cut to its UTC date so that day is still scanned; its headlines at or
            // after Before are dropped by the time filter below.
            var last = query.Before.HasValue
                ? DateOnly.FromDateTime(query.Before.GetValueOrDefault().UtcDateTime)
                : DateOnly.MaxValue;

            foreach (var day in days.Where(x => x <= last).OrderDescending())
            {
                // A day with no summary yet is always read, and GetDay builds its summary; a
                // summarized day is read only if it may hold the symbol and at least one requested
                // provider.
                if (!_summaries.TryGetValue(day, out var summary)
                    || ((symbol is null || summary.Symbols.Contains(symbol))
                        && (query.ProviderKeys is null || summary.ProviderKeys.Overlaps(query.ProviderKeys))))
                {
                    results.AddRange(GetDay(day)
                        .Where(x => (!query.Before.HasValue || x.Time < query.Before)
                            && (query.ProviderKeys is null || query.ProviderKeys.Contains(NewsHelpers.GetProviderKey(x.SourceId, x.ProviderCode)))
                            && (symbol is null || x.IsAbout(symbol))
                            && x.MatchesSearch(query.Text)
                            && !x.IsExcludedSecHeadline())
                        .OrderByDescending(x => x.Time));
                }

                // Days come newest first, so collecting one past Limit is enough to set HasMore:
                // with Limit 20, the loop stops once 21 or more are gathered, 20 are returned and
                // HasMore is true.
                if (results.Count > query.Limit)
                {
                    break;
                }
            }
        }

        return new NewsHeadlinesPageDto
        {
            Headlines = [.. results.Take(query.Limit)],
            HasMore = results.Count > query.Limit
        };
    }

    /// <inheritdoc/>
    public NewsArticleDto? GetArticle(NewsHeadlineDto headline)
    {
        var key = headline.GetKey();

        try
        {
            // Articles are read from the headline's UTC day, and LastOrDefault makes the most
            // recently appended article for a key win.
            var entity = _repository.GetArticles(DateOnly.FromDateTime(headline.Time.UtcDateTime)).LastOrDefault(x => x.Key == key);
            return entity is null ? null : new NewsArticleDto
            {
                Kind = entity.Kind,
                Body = entity.Body,
                Url = entity.Url
            };
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _logger.LogCaught(error, member: nameof(GetArticle));
            return null;
        }
    }

    /// <inheritdoc/>
    public void SaveArticle(NewsHeadlineDto headline, NewsArticleDto article)
    {
        // A skeleton records nothing; `GetArticle` then finds nothing next time.
        if (article.Kind is NewsArticleKind.Skeleton)
        {
            return;
        }

        try
        {
            // No existing entry is checked, so saving again adds another entry that GetArticle
            // will then prefer.
            _repository.AppendArticle(DateOnly.FromDateTime(headline.Time.UtcDateTime), new NewsArticleEntity
            {
                Key = headline.GetKey(),
                Kind = article.Kind,
                Body = article.Body,
                Url = article.Url
            });
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _logger.LogCaught(error, member: nameof(SaveArticle));
        }
    }

    /// <inheritdoc/>
    public long GetSizeBytes()
    {
        try
        {
            return _repository.GetSizeBytes();
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _logger.LogCaught(error, member: nameof(GetSizeBytes));
            // A failed size read reports zero bytes.
            return 0;
        }
    }

    /// <inheritdoc/>
    public void Clear()
    {
        using (_lock.EnterScope())
        {
            // The caches are emptied first, so even if the repository clear fails, later reads
            // reload from whatever remains stored.
            _keys.Clear();
            _days.Clear();
            _summaries.Clear();

            try
            {
                _repository.Clear();
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                _logger.LogCaught(error, member: nameof(Clear));
            }
        }
    }

    /// <inheritdoc/>
    public void ApplyRetention()
    {
        var days = _settingsManager.GetAppSettings().NewsRetentionDays;
        // Zero or negative retention keeps every day.
        if (days <= 0)
        {
            return;
        }

        // With 7 days and today D, oldest is D-7; days before D-7 are deleted and D-7 itself is
        // kept.
        var oldest = DateOnly.FromDateTime(_timeProvider.GetUtcNow().UtcDateTime).AddDays(-days);

        using (_lock.EnterScope())
        {
            try
            {
                foreach (var day in _repository.GetDays().Where(x => x < oldest))
                {
                    _repository.DeleteDay(day);
                    // Dropping the day's caches means a later Add for that date starts from an
                    // empty key set instead of keys whose files are gone; an error partway leaves
                    // earlier days already deleted.
                    _keys.Remove(day);
                    _days.Remove(day);
                    _summaries.Remove(day);
                }
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                _logger.LogCaught(error, member: nameof(ApplyRetention));
            }
        }
    }

    private HashSet<string> GetKeys(DateOnly day)
    {
        if (!_keys.TryGetValue(day, out var keys))
        {
            // The key set is built once per day, and from then on Add keeps it current.
            _keys[day] = keys = [.. GetDay(day).Select(NewsHelpers.GetKey)];
        }

        return keys;
    }

    /// <summary>
    /// Reads one day from the repository and rebuilds its summary index; recent days are also kept
    /// in memory, where appends extend the cached day in place.
    /// </summary>
    private IReadOnlyList<NewsHeadlineDto> GetDay(DateOnly day)
    {
        if (_days.TryGetValue(day, out var cached))
        {
            // The live cached list is returned, which Add keeps extending.
            return cached;
        }

        List<NewsHeadlineDto> headlines;

        try
        {
            headlines = [.. _repository.GetHeadlines(day).Select(x => x.ToMapped<NewsHeadlineDto>())];
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            _logger.LogCaught(error, member: nameof(GetDay));
            // A failed read counts as an empty day; its empty summary is still stored, so later
            // symbol or provider queries skip that day.
            headlines = [];
        }

        var summary = (Symbols: new HashSet<string>(), ProviderKeys: new HashSet<string>());
        foreach (var headline in headlines)
        {
            NewsHelpers.AddToIndex(summary.Symbols, summary.ProviderKeys, headline);
        }

        _summaries[day] = summary;

        var today = DateOnly.FromDateTime(_timeProvider.GetUtcNow().UtcDateTime);
        // Only days after three days before today are cached: with today D, days D-2 to D stay in
        // memory and D-3 is read each time.
        if (day > today.AddDays(-3))
        {
            _days[day] = headlines;
        }

        return headlines;
    }
}
