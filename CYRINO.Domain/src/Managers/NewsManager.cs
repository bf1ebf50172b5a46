/*
 * Combines a set of news sources with a local archive and a small in-memory article cache.
 * Provider lists and headline pages are requested from the available sources in parallel. A
 * failure in one source is logged and swallowed, and an exception is only thrown when every source
 * fails. Headline pages are merged with archive results, and the live headlines received are
 * written back to the archive. Live subscriptions merge the source streams, drop exact repeats by
 * key and near-repeat stories, and archive each unique headline. Article reads try the cache, then
 * the archive, then the owning source, with the cache shared between callers under a lock.
 */
using System.Runtime.CompilerServices;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using CYRINO.Contracts.Requests.News;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <inheritdoc />
public class NewsManager : INewsManager
{
    private INewsArchiveManager                          _archiveManager;
    private TimeProvider                                 _timeProvider;
    private ILogger<NewsManager>                         _logger;
    /// <summary>
    /// A fixed snapshot of the injected sources, taken once in the constructor; every method
    /// filters it by availability and capability on each call.
    /// </summary>
    private readonly IReadOnlyList<INewsSource>          _sources;
    private readonly  Lock                               _articlesLock = new();
    /// <summary>
    /// Article cache keyed by the headline key, storing when each entry was cached. It is read and
    /// written only inside _articlesLock and trimmed to 50 entries in GetArticleAsync.
    /// </summary>
    private readonly Dictionary<string, (NewsArticleDto Article, DateTimeOffset CachedAt)> _articles = [];

    /// <summary>
    ///     Primary constructor
    /// </summary>
    public NewsManager(IEnumerable<INewsSource> sources, INewsArchiveManager archiveManager, TimeProvider timeProvider
                     , ILogger<NewsManager>     logger)
    {
        _archiveManager = archiveManager;
        _timeProvider   = timeProvider;
        _logger         = logger;
        // Copies the injected sequence into a list so that it is enumerated only once and later
        // lookups see the same sources.
        var list = new List<INewsSource>();
        list.AddRange(sources);
        _sources   = list.AsReadOnly();
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<NewsProviderDto>> GetProvidersAsync(CancellationToken cancellationToken = default)
    {
        List<INewsSource> available = _sources.Where(x => x.IsAvailable).ToList();
        if (available.Count == 0)
        {
            return [];
        }

        (IReadOnlyList<NewsProviderDto>, Exception?)[] results = await Task.WhenAll(
            available.Select(async source =>
                             {
                                 // Each source's failure is turned into a result tuple instead of
                                 // being thrown, so one failing source cannot fault Task.WhenAll;
                                 // cancellation is excluded and still propagates.
                                 try
                                 {
                                     IReadOnlyList<NewsProviderDto> r = await source.GetProvidersAsync(cancellationToken);
                                     return (r, (Exception?)null as Exception);
                                 }
                                 catch (Exception e) when (e is not OperationCanceledException)
                                 {
                                     _logger.LogCaught(e, LogLevel.Warning, member: "GetProvidersAsync");
                                     return ((IReadOnlyList<NewsProviderDto>)Array.Empty<NewsProviderDto>(), e);
                                 }
                             })
                    );
        // Throws only when every queried source failed, rethrowing the first one's exception. With
        // three sources and two failures, the providers of the remaining source are returned.
        if (results.All(x => x.Item2 != null))
        {
            throw results[0].Item2!;
        }
        var result = new List<NewsProviderDto>();
        result.AddRange(results.SelectMany(x => x.Item1));
        return result;
    }

    /// <inheritdoc />
    public async Task<NewsHeadlinesPageDto> GetHeadlinesAsync(GetNewsHeadlinesRequest request
      , CancellationToken cancellationToken = default)
    {
        request.Validate();
        // A request without a contract needs broad-tape coverage and one with a contract needs
        // per-symbol coverage. Both are combined with History below, so providers and sources must
        // carry both flags.
        var needed =  request.Contract == null ? NewsSourceCapabilities.BroadTape : NewsSourceCapabilities.BySymbol;
        var providers = request.Providers
                               .Where(x => x.Capabilities.HasFlag(NewsSourceCapabilities.History | needed))
                               .ToList();
        // A source is queried only if it is available, has the same capability flags, and owns at
        // least one of the filtered providers.
        List<INewsSource> sources = _sources.Where(x => x.IsAvailable
                                                     && x.Capabilities.HasFlag(NewsSourceCapabilities.History  | needed)
                                                     && providers.Any(p => p.SourceId == x.Id)
                                                  )
                                            .ToList();
        // Only the provider list is checked here. If providers remain but no source qualifies, the
        // call continues with the archive alone.
        if (providers.Count == 0)
        {
            throw new DrabeTiaBadRequestException(NewsValidationCodes.NeedProvidersAndSources.GetValidationMessage());
        }

        // 1) Archive
        Task<NewsHeadlinesPageDto> archived = Task.Run(
            () => _archiveManager.GetHeadlines(new()
                                               {
                                                   ProviderKeys =
                                                       providers.Select(NewsHelpers.GetProviderKey).ToHashSet(),
                                                   Symbol = request.Contract?.GetDisplayName() ?? request.Contract?.Symbol,
                                                   Before = request.Before,
                                                   Limit  = request.Limit
                                               }),
            cancellationToken
        );

        // 2) Upstream in parallel — each provider with its own cursor.
        var asked = new GetNewsHeadlinesRequest
                    {
                        Contract  = request.Contract,
                        Providers = providers,
                        Before    = request.Before,
                        Limit     = request.Limit
                    };
        (NewsHeadlinesPageDto, Exception?)[] results = await Task.WhenAll(
            sources.Select(async source =>
                             {
                                 try
                                 {
                                     NewsHeadlinesPageDto r = await source.GetHeadlinesAsync(asked, cancellationToken);
                                     return (r, (Exception?)null as Exception);
                                 }
                                 catch (Exception e) when (e is not OperationCanceledException)
                                 {
                                     _logger.LogCaught(e, LogLevel.Warning, member: "GetHeadlinesAsync");
                                     return (new NewsHeadlinesPageDto(), e);
                                 }
                             })
                    );
        // The archive query was started before the upstream calls and ran alongside them; it is
        // awaited only here.
        NewsHeadlinesPageDto archive = await archived;
        if (results.Length != 0)
        {
            // Upstream failure only becomes an error when every source failed and the archive has
            // no headlines. With zero sources the results array is empty, so this never throws.
            if (results.All(x => x.Item2 != null) && archive.Headlines.Count == 0)
            {
                throw results[0].Item2!;
            }
        }

        // Failed sources contributed empty placeholder pages; they are dropped so they cannot
        // affect HasMore.
        List<NewsHeadlinesPageDto> pages = results.Where(x => x.Item2 == null)
                                                  .Select(x => x.Item1)
                                                  .ToList();
        // 3) Merge: archive + live, re-sorted, deduplicated.
        var     live= pages.SelectMany(x => x.Headlines).ToList();
        // Live headlines are saved only after the archive result was obtained, so they are not
        // returned twice from the archive in this same call.
        _archiveManager.Add(live);
        // int.MaxValue means no trimming happens inside the merge; the page is cut to
        // request.Limit below, so HasMore can see whether anything was cut.
        List<NewsHeadlineDto> merged = NewsHelpers.MergeStories(live.Concat(archive.Headlines)
                                                                   , int.MaxValue
                                                                   , NewsConstants.StoryWindow);
        // Example: with Limit 20 and 25 merged stories, 20 are returned and HasMore is true even
        // if no contributor reported more.
        return new()
               {
                   Headlines = merged.Take(request.Limit)
                                     .ToList(),
                   // More if we trimmed stories or if any contributor had more.
                   HasMore = merged.Count > request.Limit || archive.HasMore || pages.Any(x => x.HasMore)
               };
    }

    /// <inheritdoc />
    public async IAsyncEnumerable<NewsHeadlineDto> SubscribeHeadlinesAsync(SubscribeNewsRequest              request
    ,                                                                      [EnumeratorCancellation] 
                                                                           CancellationToken                 cancellationToken = default)
    {
        // Because this is an async iterator, validation and the checks below only run when the
        // caller first calls MoveNextAsync, not when the method is called.
        request.Validate();
        // Live is always required, plus broad-tape or per-symbol coverage depending on whether a
        // contract is given.
        var needed = NewsSourceCapabilities.Live | (request.Contract == null
                                                            ? NewsSourceCapabilities.BroadTape
                                                            : NewsSourceCapabilities.BySymbol);
        var providers = request.Providers.Where(x => x.Capabilities.HasFlag(needed))
                               .ToList();
        var sources = _sources.Where(x => x.IsAvailable
                                              && x.Capabilities.HasFlag(needed)
                                              && providers.Any(p => p.SourceId == x.Id))
                              .ToList();

        // Sources receive only the providers that passed the capability filter, not the caller's
        // full list.
        var asked = new SubscribeNewsRequest { Contract = request.Contract, Providers = providers };
        // Each source's stream is only created here. A missing match throws on first enumeration,
        // just like a request with no providers.
        var       streams = sources.Select(x => x.SubscribeHeadlinesAsync(asked, cancellationToken)).ToList();
        if (streams.Count is 0)
        {
            throw new DrabeTiaBadRequestException(NewsValidationCodes.NeedProvidersAndSources.GetValidationMessage());
        }

        // Timestamp -> normalized title per recent story, oldest first.
        var seen    = new HashSet<string>();
        var stories = new Dictionary<string, List<(DateTimeOffset Time, string Title)>>();
        // Cancellation is passed to MergeAsync rather than to the enumerator. await using disposes
        // the merged enumerator, and with it the source streams, when the consumer stops.
        await using IAsyncEnumerator<NewsHeadlineDto> merged = ((IReadOnlyList<IAsyncEnumerable<NewsHeadlineDto>>)streams).MergeAsync(cancellationToken).GetAsyncEnumerator(default);
        while (await merged.MoveNextAsync())
        {
            NewsHeadlineDto headline = merged.Current;
            // Exact repeats of a key are skipped before archiving. The seen set lasts for the
            // whole subscription.
            if (!seen.Add(NewsHelpers.GetKey(headline)))
            {
                continue;
            }
            // Every unique headline is archived, even one that is then suppressed as a repeat of a
            // recent story.
            _archiveManager.Add([headline]);
            if (NewsHelpers.IsRepeatedStory(stories, headline, NewsConstants.StoryWindow))
            {
                continue;
            }
            yield return  headline;
        }
    }

    /// <inheritdoc />
    public async Task<IReadOnlyList<NewsProviderDto>> GetBroadTapeProvidersAsync(IEnumerable<NewsProviderDto> providers
    ,                                                                            CancellationToken            cancellationToken = default)
    {
        var result = new List<NewsProviderDto>();
        foreach (NewsProviderDto provider in providers)
        {
            // Providers are checked one after another, each awaiting its source, so the total time
            // grows with the number of broad-tape providers.
            if (provider.Capabilities.HasFlag(NewsSourceCapabilities.BroadTape))
            {
                // Resolve owning source
                INewsSource? source = _sources.FirstOrDefault(x => x.Id == provider.SourceId);
                // The owning source must be available and support both live and broad-tape news;
                // otherwise the provider is silently left out.
                if (source is not null && source.IsAvailable && source.Capabilities.HasFlag(NewsSourceCapabilities.Live | NewsSourceCapabilities.BroadTape))
                {
                    if (await source.HasBroadTapeAsync(provider.Code, cancellationToken))
                    {
                        result.Add(provider);
                    }
                }
            }
        }

        return result;
    }

    /// <inheritdoc />
    public async Task<NewsArticleDto?> GetArticleAsync(NewsHeadlineDto    headline
    ,                                      CancellationToken cancellationToken = default)
    {
        // The lock is held only around dictionary access and never across awaits. Two concurrent
        // misses for the same key may both fetch, and the later write wins.
        var key = NewsHelpers.GetKey(headline);
        using (_articlesLock.EnterScope())
        {
            // An entry counts as a hit only while it is younger than ArticleCacheTtl. Expired
            // entries stay until they are overwritten or evicted.
            if (_articles.TryGetValue(key, out (NewsArticleDto Article, DateTimeOffset CachedAt) cached) && _timeProvider.GetUtcNow() - cached.CachedAt < NewsConstants.ArticleCacheTtl)
            {
                return cached.Article;
            }
        }

        // 1) Local archive first — captured at ingest, no network needed.
        NewsArticleDto? article = await Task.Run(() => _archiveManager.GetArticle(headline), cancellationToken);
        if (article == null)
        {
            INewsSource? source = _sources.FirstOrDefault(x => x.Id == headline.SourceId);
            // Without an available owning source that supports full articles, the call fails with
            // a bad-request error instead of returning null.
            if (source is null || !source.IsAvailable || !source.Capabilities.HasFlag(NewsSourceCapabilities.Articles))
            {
                throw new DrabeTiaBadRequestException(NewsValidationCodes.FullArticleUnavailable.GetValidationMessage());
            }

            // 2) Upstream.
            article      =  await source.GetArticleAsync(headline, cancellationToken);
            // Keeps the headline's URL when the source returned an article without one.
            article.Url  ??= headline.Url;
            // Stores the fetched article so the next cache miss can be served from the archive
            // without the network.
            _archiveManager.SaveArticle(headline, article);
        }

        using (_articlesLock.EnterScope())
        {
            // Archive hits are also cached, and the timestamp is refreshed on every write,
            // restarting the TTL.
            _articles[key] = (article, _timeProvider.GetUtcNow());
            // Evicts the oldest cached entries until 50 remain; usually one entry per insert, each
            // found by a linear scan.
            while (_articles.Count > 50)
            {
                _articles.Remove(_articles.MinBy(x => x.Value.CachedAt)
                                          .Key);
            }
        }

        return article;
    }

    /// <inheritdoc />
    public Task<NewsHeadlinesPageDto> SearchArchiveAsync(SearchNewsRequest request
    ,                                                    CancellationToken cancellationToken = default)
    {
        request.Validate();
        // An empty provider list becomes a null key set rather than an empty set. The query is
        // trimmed before the search, and the token can only stop the work before it starts.
        return Task.Run(() => _archiveManager.GetHeadlines(new()
                                              {
                                                  ProviderKeys = request.Providers.Count == 0
                                                                     ? null
                                                                     : request.Providers.Select(NewsHelpers.GetProviderKey)
                                                                              .ToHashSet(),
                                                  Text = request.Query.Trim(), Before = request.Before,
                                                  Limit = request.Limit
                                              })
                        , cancellationToken);
    }

    public long GetArchiveSizeBytes()
    {
        return _archiveManager.GetSizeBytes();
    }

    /// <inheritdoc />
    public void ClearArchive()
    {
        // Clearing the cache together with the archive keeps cached articles from outliving the
        // archive they came from.
        _archiveManager.Clear();
        using (_articlesLock.EnterScope())
        {
            _articles.Clear();
        }
    }
}
