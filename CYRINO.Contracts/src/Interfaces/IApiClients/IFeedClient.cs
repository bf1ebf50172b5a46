using CYRINO.Contracts.Dtos.Feeds;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>HTTP client for the user-configured JSON feeds (market headlines + movers).</summary>
public interface IFeedClient
{
    /// <summary>Fetches <paramref name="url"/> and returns the extracted feed response.</summary>
    /// <param name="conditions">Optional HTTP conditions the response must meet.</param>
    Task<FeedResponseDto> GetAsync(string url, FeedConditionsDto? conditions = null, CancellationToken cancellationToken = default);

    /// <summary>Fetches <paramref name="url"/> and returns the raw body text - no extraction.</summary>
    Task<string> GetTextAsync(string url, CancellationToken cancellationToken = default);
}
