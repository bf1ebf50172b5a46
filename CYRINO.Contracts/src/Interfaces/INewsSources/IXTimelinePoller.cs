/*
 * Contract for a screen name's headlines: a live async stream, or a page with a limit fetched
 * before an optional time.
 */
using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Interfaces.INewsSources;

public interface IXTimelinePoller
{
    IAsyncEnumerable<NewsHeadlineDto> WatchAsync(string screenName, CancellationToken cancellationToken = default);
    Task<NewsHeadlinesPageDto> FetchAsync(string screenName, DateTimeOffset? before, int limit, CancellationToken cancellationToken = default);
}
