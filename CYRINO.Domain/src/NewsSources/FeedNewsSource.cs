/*
 * Presents a fixed set of configured feeds as one news source. It lists the feeds as providers,
 * fetches per-symbol headline history through the poller, streams live headlines and builds
 * article bodies. Each method first maps the requested provider codes to feed definitions. It then
 * keeps the feeds whose URLs suit the request. History fetches run in parallel and are merged
 * newest-first, while live streams from several feeds are merged into one sequence.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using CYRINO.Contracts.Requests.News;
using Microsoft.Extensions.Logging;
using System.Runtime.CompilerServices;

namespace CYRINO.Domain.NewsSources;

public class FeedNewsSource : INewsSource
{
    INewsFeedPoller _poller;
    IFeedClient _feedClient;
    ISettingsManager _settingsManager;
    ILogger<FeedNewsSource> _logger;

    public FeedNewsSource(
        INewsFeedPoller poller,
        IFeedClient feedClient,
        ISettingsManager settingsManager,
        ILogger<FeedNewsSource> logger)
    {
        _poller = poller;
        _feedClient = feedClient;
        _settingsManager = settingsManager;
        _logger = logger;
    }

    public string Id => "lt";

    public string Name => "Limitless Workstation";

    public NewsSourceCapabilities Capabilities =>
        NewsSourceCapabilities.BySymbol |
        NewsSourceCapabilities.History |
        NewsSourceCapabilities.Live |
        NewsSourceCapabilities.Articles |
        NewsSourceCapabilities.BroadTape;

    /// <summary>
    /// Settings are read on every access, so switching the feeds setting takes effect without
    /// rebuilding the source.
    /// </summary>
    public bool IsAvailable => _settingsManager.GetAppSettings().NewsFeeds;

    public Task<IReadOnlyList<NewsProviderDto>> GetProvidersAsync(CancellationToken cancellationToken = default) =>
        Task.FromResult<IReadOnlyList<NewsProviderDto>>(
            [.. FeedNewsConstants.Feeds.Select(NewsFeedHelpers.ToProvider)]);

    public async Task<NewsHeadlinesPageDto> GetHeadlinesAsync(GetNewsHeadlinesRequest request, CancellationToken cancellationToken = default)
    {
        var symbol = request.Contract?.Symbol;
        // A missing or empty symbol returns an empty page without contacting any feed.
        if (symbol == null || symbol.Length == 0)
            return new NewsHeadlinesPageDto();
        // Codes that FindFeed cannot resolve are dropped by OfType, and feeds with no symbol URL
        // cannot answer a per-symbol history request.
        var feeds = NewsHelpers.GetProviderCodes(request.Providers, Id)
            .Select(NewsFeedHelpers.FindFeed)
            .OfType<NewsFeedDefinitionDto>()
            .Where(f => f.SymbolUrl != null)
            .ToList();
        if (feeds.Count == 0)
            return new NewsHeadlinesPageDto();
        var results = await Task.WhenAll(feeds.Select(async feed =>
        {
            // Each feed's failure is logged and replaced by an empty page, so one failing feed
            // does not sink the others, while cancellation still propagates.
            try
            {
                var page = await _poller.FetchAsync(feed.Code, symbol, request.Before, cancellationToken);
                return (Page: page, Error: (Exception?)null);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogCaught(ex, LogLevel.Warning, nameof(GetHeadlinesAsync));
                return (Page: new NewsHeadlinesPageDto(), Error: (Exception?)ex);
            }
        }));
        // An error surfaces only when every feed failed, and it rethrows the first feed's
        // exception; partial failures still yield a page.
        if (results.All(x => x.Error != null))
            throw results[0].Error!;
        // For example, with Limit 2 and feeds returning 3 and 1 headlines, the 4 merged items are
        // sorted newest-first and 2 are taken, and HasMore is true because 4 > 2.
        var merged = results.SelectMany(x => x.Page.Headlines)
            .Where(x => request.Before == null || x.Time < request.Before)
            .OrderByDescending(x => x.Time)
            .ToList();
        return new NewsHeadlinesPageDto
        {
            Headlines = merged.Take(request.Limit).ToList(),
            HasMore = merged.Count > request.Limit || results.Any(x => x.Page.HasMore),
        };
    }

    public async IAsyncEnumerable<NewsHeadlineDto> SubscribeHeadlinesAsync(
        SubscribeNewsRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Feeds without a symbol URL are kept here, unlike in history, because live mode can also
        // use their broad tape.
        var feeds = NewsHelpers.GetProviderCodes(request.Providers, Id)
            .Select(NewsFeedHelpers.FindFeed)
            .OfType<NewsFeedDefinitionDto>()
            .ToList();
        var symbol = request.Contract?.Symbol;
        var streams = new List<IAsyncEnumerable<NewsHeadlineDto>>();
        foreach (var feed in feeds)
        {
            // With no symbol, only feeds that have broad URLs contribute, each through an
            // unfiltered broad-tape watch.
            if (symbol == null || symbol.Length == 0)
            {
                if (feed.BroadUrls.Count > 0)
                    streams.Add(_poller.WatchAsync(feed.Code, null, cancellationToken));
                continue;
            }
            if (feed.SymbolUrl != null)
                streams.Add(_poller.WatchAsync(feed.Code, symbol, cancellationToken));
            // Feeds that tag symbols also contribute their broad tape, filtered by IsAbout, so one
            // feed may supply both a per-symbol stream and a filtered broad stream.
            if (feed.TagsSymbols && feed.BroadUrls.Count > 0)
                streams.Add(_poller.WatchAsync(feed.Code, null, cancellationToken).Where(x => x.IsAbout(symbol)));
        }
        // With nothing to watch, the sequence ends at once instead of awaiting an empty merge.
        if (streams.Count == 0)
            yield break;
        await foreach (var h in streams.MergeAsync(cancellationToken))
            yield return h;
    }

    /// <summary>
    /// An unresolved code makes the null-conditional yield null, and null &gt; 0 is false.
    /// </summary>
    public Task<bool> HasBroadTapeAsync(string providerCode, CancellationToken cancellationToken = default) =>
        Task.FromResult(providerCode.FindFeed()?.BroadUrls.Count > 0);

    public async Task<NewsArticleDto> GetArticleAsync(NewsHeadlineDto headline, CancellationToken cancellationToken = default)
    {
        // Filing index → the filing document itself, with the exhibit (the press release)
        // appended when one is listed
        var feed = NewsFeedHelpers.FindFeed(headline.ProviderCode);
        // For SEC feeds, the index page is fetched and parsed into the filing document text plus
        // an optional exhibit URL, and the exhibit is fetched only when listed.
        if (feed?.Kind == NewsFeedKind.Sec && headline.Url is { } indexUrl)
        {
            var (document, exhibit1) = NewsFeedHelpers.ParseSecFilingIndex(await _feedClient.GetTextAsync(indexUrl, cancellationToken), indexUrl);
            if (exhibit1 != null)
            {
                var press = NewsHelpers.HtmlToPlainText(await _feedClient.GetTextAsync(exhibit1, cancellationToken));
                if (press.Length > 0)
                    document = $"{document}\n\nPress release:\n\n{press}";
            }
            return new NewsArticleDto { Kind = NewsArticleKind.Html, Body = document, Url = indexUrl };
        }
        // Other feeds have no article fetch, so the headline summary becomes the body, with an
        // empty body when there is no summary.
        var body = headline.Summary ?? string.Empty;
        return new NewsArticleDto
        {
            Kind = NewsHelpers.GetTextKind(body),
            Body = body,
            Url = headline.Url,
        };
    }
}
