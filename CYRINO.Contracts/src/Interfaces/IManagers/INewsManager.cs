using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Requests.News;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// News providers, headlines, articles and the local archive.
/// </summary>
public interface INewsManager
{
    /// <summary>
    /// The broker's provider list; GetBroadTapeProvidersAsync narrows it for subscribing.
    /// </summary>
    Task<IReadOnlyList<NewsProviderDto>> GetProvidersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// A paged one-off fetch, unlike the open-ended subscription below.
    /// </summary>
    Task<NewsHeadlinesPageDto> GetHeadlinesAsync(GetNewsHeadlinesRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// Open-ended; subscribable (the hub does) providers only, at most 10 per call, and the
    /// historical-only Flow source in a request is stripped before it reaches the broker.
    /// </summary>
    IAsyncEnumerable<NewsHeadlineDto> SubscribeHeadlinesAsync(SubscribeNewsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The user's providers, capped at the 10-per-connection band's first 10 and with Flow
    /// swapped in for the unsubscribable ones — IB rejects connection-wide subscribes over 10
    /// whole. Empty when the user holds no news entitlements at all.
    /// </summary>
    Task<IReadOnlyList<NewsProviderDto>> GetBroadTapeProvidersAsync(IEnumerable<NewsProviderDto> providers, CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a non-null article; GetArticle on the archive is the nullable, local-only
    /// counterpart.
    /// </summary>
    Task<NewsArticleDto> GetArticleAsync(NewsHeadlineDto headline, CancellationToken cancellationToken = default);

    /// <summary>
    /// Historical-only; no alert behind this path — batch answers keyed by ticker would fire
    /// mass false alarms. Mirror matches client-side via <see cref="INewsAlertManager.Matches"/>.
    /// </summary>
    Task<NewsHeadlinesPageDto> SearchArchiveAsync(SearchNewsRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// The archive — every loaded headline since first run, plus each read article and its
    /// identity set — not just what the connected gateway has in reach.
    /// </summary>
    long GetArchiveSizeBytes();

    /// <summary>
    /// ClearArchive pairs with GetArchiveSizeBytes, so the size can be shown before and after
    /// clearing.
    /// </summary>
    void ClearArchive();
}
