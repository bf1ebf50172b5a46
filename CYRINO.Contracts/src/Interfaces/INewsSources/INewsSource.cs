/*
 * Contract for one news source with an id, a name, a capabilities value and an availability flag.
 * It lists providers, pages headlines by request, streams headlines by request, asks whether a
 * provider has a broad tape, and loads the article behind a headline. All of these calls are async
 * and take an optional cancellation token.
 */
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Requests.News;

namespace CYRINO.Contracts.Interfaces.INewsSources;

public interface INewsSource
{
    string Id { get; }
    string Name { get; }
    NewsSourceCapabilities Capabilities { get; }
    bool IsAvailable { get; }
    Task<IReadOnlyList<NewsProviderDto>> GetProvidersAsync(CancellationToken cancellationToken = default);
    Task<NewsHeadlinesPageDto> GetHeadlinesAsync(GetNewsHeadlinesRequest request, CancellationToken cancellationToken = default);
    IAsyncEnumerable<NewsHeadlineDto> SubscribeHeadlinesAsync(SubscribeNewsRequest request, CancellationToken cancellationToken = default);
    Task<bool> HasBroadTapeAsync(string providerCode, CancellationToken cancellationToken = default);
    Task<NewsArticleDto> GetArticleAsync(NewsHeadlineDto headline, CancellationToken cancellationToken = default);
}
