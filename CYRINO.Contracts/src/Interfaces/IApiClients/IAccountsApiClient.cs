using CYRINO.Contracts.Dtos.AppAccount;

namespace CYRINO.Contracts.Interfaces.IApiClients;

// The account endpoints, from the app's side: sessions, registration, licenses, beta usage.
// Implemented by the shell (the HTTP client lives there); the library's services take this
// interface and stay process-agnostic.
//
// Every call returns the answer the destination's statuses map to (ApiResponse.FromHttpStatusCode),
// not an HttpResponseMessage: the caller never reads HTTP's status vocabulary, the way the
// websites wrap their model client (CLAUDE.md, client response code validation).

public interface IAccountsApiClient
{
    /// <summary>
    /// Refresh and delete both need the session id together with its refresh token.
    /// </summary>
    Task<SiteApiResponseDto> CreateSessionAsync(AccountLogInDto logIn, CancellationToken cancellationToken = default);
    Task<SiteApiResponseDto> RefreshSessionAsync(long sessionId, AccountRefreshTokenDto refresh, CancellationToken cancellationToken = default);
    Task<SiteApiResponseDto> DeleteSessionAsync(long sessionId, AccountRefreshTokenDto refresh, CancellationToken cancellationToken = default);

    /// <summary>
    /// Registration takes two steps: verify takes the id that create returned.
    /// </summary>
    Task<SiteApiResponseDto> CreateRegistrationAsync(AccountRegistrationDto registration, CancellationToken cancellationToken = default);
    Task<SiteApiResponseDto> VerifyRegistrationAsync(long registrationId, AccountVerificationDto verification, CancellationToken cancellationToken = default);

    /// <summary>
    /// Calls made for a signed-in user take the access token as an argument rather than holding it.
    /// The caller owns keeping it fresh.
    /// </summary>
    Task<SiteApiResponseDto> GetMyLicensesAsync(string accessToken, CancellationToken cancellationToken = default);
    Task<SiteApiResponseDto> CheckLicenseAsync(AccountKeyCheckDto check, string accessToken, CancellationToken cancellationToken = default);

    Task<SiteApiResponseDto> SendBetaUsageAsync(BetaUsageReportDto report, string accessToken, CancellationToken cancellationToken = default);

    // Reachability check for connecting clients: answers like the login endpoint but writes
    // nothing and accepts anonymous callers, so a connection test can't create sessions.
    Task<SiteApiResponseDto> PingAsync(CancellationToken cancellationToken = default);
}
