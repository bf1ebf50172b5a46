using System.Runtime.CompilerServices;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.INewsSources;
using CYRINO.Contracts.Requests.News;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.NewsSources;

/// <summary>
/// One companion-X <see cref="INewsSource"/>: each <c>x:&lt;handle&gt;</c> provider is that
/// companion's own polled timeline.
/// </summary>
/// <param name="accountManager">Resolves each provider's companion account.</param>
/// <param name="poller">Fetches and caches each timeline.</param>
/// <param name="logger">Captures failures.</param>
public class XNewsSource(
    IXAccountManager accountManager,
    IXTimelinePoller poller,
    ILogger<XNewsSource> logger) : INewsSource
{
    /// <summary>The most companions a multi-provider page query pages further back at once.</summary>
    public const int MaxPagedAccounts = 10;

    public string Id => "x";
    public string Name => "X";
    public NewsSourceCapabilities Capabilities =>
        NewsSourceCapabilities.Live
        | NewsSourceCapabilities.History
        | NewsSourceCapabilities.Articles
        | NewsSourceCapabilities.BySymbol
        | NewsSourceCapabilities.BroadTape;
    /// <summary>
    /// Availability follows the account manager's connection status alone, not whether any account
    /// is linked.
    /// </summary>
    public bool IsAvailable => accountManager.GetStatus().IsConnected;

    /// <summary>Lists one provider per companion account.</summary>
    public Task<IReadOnlyList<NewsProviderDto>> GetProvidersAsync(CancellationToken cancellationToken = default)
    {
        // Copied into a new list so callers get a read-only view not tied to the manager's
        // collection.
        var providers = new List<NewsProviderDto>();
        providers.AddRange(accountManager.GetAccounts().Select(XHelpers.ToProvider));
        return Task.FromResult<IReadOnlyList<NewsProviderDto>>(providers.AsReadOnly());
    }

    /// <summary>Fetches each companion account's polled timeline.</summary>
    /// <remarks>
    /// <b>Paging is per-account by cursor</b>, not a flat merged-newest read: each account is
    /// first fetched without a cursor, and every account whose page reports more is then paged
    /// by the cursor, so each account contributes its whole history and the client can keep
    /// scrolling through them.
    /// <para>
    /// At most <see cref="MaxPagedAccounts"/> accounts are paged per call, those whose oldest
    /// fetched headline is newest first (an account with no headlines goes first).
    /// </para>
    /// <para>
    /// A failed cursor fetch is logged and surfaced as that account's error rather than failing
    /// the whole page; the account then contributes its first page cut at the cursor. Only when
    /// every account fails is the first error thrown.
    /// </para>
    /// </remarks>
    public async Task<NewsHeadlinesPageDto> GetHeadlinesAsync(
        GetNewsHeadlinesRequest request,
        CancellationToken cancellationToken = default)
    {
        var handles = GetHandles(request.Providers);
        // No provider resolved to a known account, so the page is empty with HasMore false.
        if (handles.Count == 0) return new NewsHeadlinesPageDto();

        // Null or empty symbol means no ticker filter; the same test guards the merge and the live
        // stream.
        var symbol = request.Contract?.Symbol;

        // The uncursored fetch of every account runs first.
        var known = await Task.WhenAll(
            handles.Select(x => poller.FetchAsync(x, null, int.MaxValue, cancellationToken)));

        // Only accounts that report more get the cursor page, and at most
        // MaxPagedAccounts of them so one call stays bounded.
        var paged = request.Before == null
            ? []
            : handles
                .Select((Handle, i) => (Handle, Page: known[i]))
                .Where(x => x.Page.HasMore)
                .OrderByDescending(x => x.Page.Headlines.Count > 0
                    ? x.Page.Headlines[^1].Time
                    : DateTimeOffset.MaxValue)
                .Take(MaxPagedAccounts)
                .Select(x => x.Handle)
                .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Results stay in handle order, so known[i] and all[i] refer to the same account.
        var all = await Task.WhenAll(handles.Select(async (handle, i) =>
        {
            // An account not chosen for the cursor fetch still contributes its uncursored page cut
            // at the cursor, so no account drops out of a cursored page.
            if (!paged.Contains(handle)) return (Page: Older(known[i], request.Before), Err: (Exception?)null);
            try
            {
                // Only this fetch honours request.Limit; the uncursored fetch above asks for
                // int.MaxValue so the ordering below can see each account's oldest cached
                // headline.
                var page = await poller.FetchAsync(handle, request.Before, request.Limit, cancellationToken);
                return (Page: page, Err: (Exception?)null);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                logger.LogCaught(ex, LogLevel.Warning);
                return (Page: Older(known[i], request.Before), Err: ex);
            }
        }));

        // Throws only when every account's cursor fetch failed; with no cursor no account can fail
        // here, since unpaged accounts never set an error.
        if (all.All(x => x.Err != null)) throw all[0].Err!;

        // Merge every account's page, newest first, and take the newest Limit of the merge.
        var merged = all
            .SelectMany(x => x.Page.Headlines)
            .Where(x => symbol is not { Length: > 0 } || XHelpers.IsAbout(x, symbol))
            .OrderByDescending(x => x.Time)
            .ToList();
        // HasMore stays true while any account still reports more, even if the merged list fits in
        // Limit, so the client keeps paging until every account is exhausted.
        return new NewsHeadlinesPageDto
        {
            Headlines = merged.Take(request.Limit).ToList(),
            HasMore = merged.Count > request.Limit || all.Any(x => x.Page.HasMore)
        };
    }

    /// <summary>Streams the companions' polled timelines merged.</summary>
    public async IAsyncEnumerable<NewsHeadlineDto> SubscribeHeadlinesAsync(
        SubscribeNewsRequest request,
        [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var symbol = request.Contract?.Symbol;
        var streams = GetHandles(request.Providers)
            .Select(x => poller.WatchAsync(x, cancellationToken))
            .ToList();
        // With no resolved handles the stream ends at once rather than waiting on an empty merge.
        if (streams.Count == 0) yield break;
        await foreach (var headline in AsyncEnumerableHelpers.MergeAsync(streams, cancellationToken))
        {
            if (symbol is not { Length: > 0 } || XHelpers.IsAbout(headline, symbol))
                yield return headline;
        }
    }

    /// <summary>True for every <c>x:&lt;handle&gt;</c> provider code.</summary>
    public Task<bool> HasBroadTapeAsync(string providerCode, CancellationToken cancellationToken = default) =>
        Task.FromResult(GetHandles([providerCode]).Count > 0);

    /// <summary>The headline's summary, or the headline itself, as the article body.</summary>
    public Task<NewsArticleDto> GetArticleAsync(NewsHeadlineDto headline, CancellationToken cancellationToken = default) =>
        Task.FromResult(new NewsArticleDto { Kind = NewsArticleKind.Html, Body = headline.Summary ?? headline.Headline, Url = headline.Url });

    private List<string> GetHandles(IEnumerable<NewsProviderDto> providers) =>
        GetHandles(providers.GetProviderCodes(Id));

    /// <summary>
    /// Codes naming no current account are dropped, and the account's own ScreenName is returned,
    /// so later lookups use its stored casing; two codes for one handle in different case give one
    /// entry.
    /// </summary>
    private List<string> GetHandles(IEnumerable<string> providerCodes)
    {
        // Read once so every code is matched against the same snapshot of accounts.
        var accounts = accountManager.GetAccounts();
        return providerCodes
            .Select(XHelpers.FromProviderCode)
            .Select(x => accounts.FirstOrDefault(a => XHelpers.IsSameHandle(a.ScreenName, x)))
            .OfType<XAccountDto>()
            .Select(x => x.ScreenName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The page's headlines older than <paramref name="before"/>, carrying the page's has-more
    /// flag; the page itself when there is no cursor.
    /// </summary>
    private static NewsHeadlinesPageDto Older(NewsHeadlinesPageDto page, DateTimeOffset? before) =>
        before is { } b
            ? new NewsHeadlinesPageDto
            {
                Headlines = page.Headlines.Where(x => x.Time < b).ToList(),
                HasMore = page.HasMore
            }
            : page;
}
