using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Interfaces.IApiClients;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Services;

/// <summary>
/// Talks to the website's account endpoints: every call returns the site's one response envelope. The access token, when
/// there is one, travels with the call.
/// </summary>
public sealed class AccountsApiClient : IAccountsApiClient
{
    #region Fields

    /// <summary>The sessions endpoint.</summary>
    private const string SessionsEndpoint = "https://accounts-portal.example/accounts/api/sessions";

    /// <summary>The registrations endpoint.</summary>
    private const string RegistrationsEndpoint = "https://accounts-portal.example/accounts/api/registrations";

    /// <summary>The HttpClient every call goes through.</summary>
    private readonly HttpClient _http;

    #endregion Fields

    #region Constructor

    /// <summary>Initializes a new instance of the <see cref="AccountsApiClient"/> class around a ready HttpClient.</summary>
    /// <param name="http">The underlying HttpClient.</param>
    public AccountsApiClient(HttpClient http)
    {
        _http = http;
    }

    #endregion Constructor

    #region Methods

    /// <summary>Creates an HttpClient configured for the website's calls, using the account request timeout.</summary>
    /// <param name="handler">An optional message handler to inject.</param>
    /// <param name="logger">An optional logger for the client.</param>
    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null)
    {
        // Every client made here shares the account request timeout, which applies to the whole
        // call, including reading the response.
        return SiteApiSender.CreateHttpClient(AppAccountConstants.RequestTimeout, handler, logger);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> CreateSessionAsync(AccountLogInDto logIn, CancellationToken cancellationToken = default)
    {
        // Logging in sends no token, because none exists until this call succeeds.
        return Send(HttpMethod.Post, SessionsEndpoint, logIn, accessToken: null, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> RefreshSessionAsync(long sessionId, AccountRefreshTokenDto refresh, CancellationToken cancellationToken = default)
    {
        // Session refresh and deletion send no access token; the refresh token in the body
        // identifies the caller, and the session id goes in the path.
        return Send(HttpMethod.Put, $"{SessionsEndpoint}/{sessionId}", refresh, accessToken: null, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> DeleteSessionAsync(long sessionId, AccountRefreshTokenDto refresh, CancellationToken cancellationToken = default)
    {
        // The refresh token rides in the body of a DELETE, so the sender has to keep a body on
        // DELETE requests.
        return Send(HttpMethod.Delete, $"{SessionsEndpoint}/{sessionId}", refresh, accessToken: null, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> CreateRegistrationAsync(AccountRegistrationDto registration, CancellationToken cancellationToken = default)
    {
        // Only the email and password go into the body, through an anonymous object, so no other
        // field of the registration is sent.
        return Send(HttpMethod.Post, RegistrationsEndpoint, new { registration.Email, registration.Password }, accessToken: null, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> VerifyRegistrationAsync(long registrationId, AccountVerificationDto verification, CancellationToken cancellationToken = default)
    {
        return Send(HttpMethod.Post, $"{RegistrationsEndpoint}/{registrationId}/verification", verification, accessToken: null, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> GetMyLicensesAsync(string? accessToken, CancellationToken cancellationToken = default)
    {
        // The access token may be null, in which case the call goes out with no token.
        return Send(HttpMethod.Get, "https://accounts-portal.example/accounts/api/licenses/mine", body: null, accessToken, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> CheckLicenseAsync(AccountKeyCheckDto check, string? accessToken, CancellationToken cancellationToken = default)
    {
        return Send(HttpMethod.Post, "https://accounts-portal.example/accounts/api/licenses/check", check, accessToken, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> SendBetaUsageAsync(BetaUsageReportDto report, string? accessToken, CancellationToken cancellationToken = default)
    {
        return Send(HttpMethod.Post, "https://accounts-portal.example/accounts/api/beta-usage", report, accessToken, cancellationToken);
    }

    /// <inheritdoc />
    public Task<SiteApiResponseDto> PingAsync(CancellationToken cancellationToken = default)
    {
        // Ping never sends a token, so it checks that the site can be reached, not whether a
        // session is valid.
        return Send(HttpMethod.Get, "https://accounts-portal.example/accounts/api/ping", body: null, accessToken: null, cancellationToken);
    }

    #endregion Methods

    #region Privates

    /// <summary>Sends one call with its body (if any) and access token (if any) through the site API sender.</summary>
    private Task<SiteApiResponseDto> Send(HttpMethod method, string url, object? body, string? accessToken, CancellationToken cancellationToken)
    {
        // All calls go through this one path, so every endpoint returns the same response envelope
        // and handles the token the same way.
        return SiteApiSender.SendAsync(_http, method, url, body, accessToken, cancellationToken);
    }

    #endregion Privates
}
