using CYRINO.Contracts.Dtos.X;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// HTTP client for the X/Twitter web API, authenticated by session cookies
/// (<see cref="XSessionDto"/>) and a CSRF token.
/// </summary>
public interface IXApiClient
{
    /// <summary>Fires when the CSRF token is refreshed, with the updated session.</summary>
    event Action<XSessionDto>? CsrfTokenRefreshed;

    /// <summary>Obtains a CSRF token for <paramref name="authToken"/>.</summary>
    Task<string> GetCsrfTokenAsync(string authToken, CancellationToken cancellationToken = default);

    /// <summary>The signed-in account's own handle.</summary>
    Task<string?> GetViewerScreenNameAsync(XSessionDto session, CancellationToken cancellationToken = default);

    /// <summary>The user record for <paramref name="screenName"/>.</summary>
    Task<XUserDto> GetUserAsync(XSessionDto session, string screenName, CancellationToken cancellationToken = default);

    /// <param name="screenName">The handle whose tweets are read.</param>
    /// <param name="cursor">The previous call's <see cref="XTimelinePageDto.NextCursor"/>; null reads the first page.</param>
    Task<XTimelinePageDto> GetUserTweetsAsync(XSessionDto? session, string screenName, string? cursor, CancellationToken cancellationToken = default);
}
