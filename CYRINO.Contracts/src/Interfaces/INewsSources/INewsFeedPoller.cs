/*
 * Contract for a provider's headlines, optionally for one symbol: a live async stream, or one page
 * fetched before an optional time.
 */
using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Interfaces.INewsSources;

public interface INewsFeedPoller
{
    IAsyncEnumerable<NewsHeadlineDto> WatchAsync(string providerCode, string? symbol, CancellationToken cancellationToken = default);
    Task<NewsHeadlinesPageDto> FetchAsync(string providerCode, string? symbol, DateTimeOffset? before, CancellationToken cancellationToken = default);
}
