/*
 * Manages the app's sign-in to a remote site. Log-in creates a server session, saves it through
 * the repository, and keeps its access token only in memory. GetAccessTokenAsync hands out that
 * cached token, or rotates the stored refresh token to get a new one. When the session has expired
 * locally or the server answers 401, it deletes the stored session and raises SessionEnded.
 * Sign-up takes two steps: StartRegistrationAsync gets a registration id, and
 * CompleteRegistrationAsync verifies the emailed code and then logs in with the same credentials.
 * The licence, key-check and beta-usage calls pass GetAccessTokenAsync and the request to make
 * into AppAccountHelpers.SendAuthorizedAsync.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers
{
    /// <summary>
    /// The account in the desktop app: signs in against the LT site, keeps the server-issued
    /// session in the repository and hands out a short-lived access token to call the site with.
    ///
    /// Expiry of the refresh token is decided by the device clock.
    /// </summary>
    public class AppAccountManager : IAppAccountManager
    {
        private readonly IAccountsApiClient _accountsApiClient;
        private readonly IAccountSessionRepository _sessionRepository;
        private readonly TimeProvider _timeProvider;
        private readonly ILogger<AppAccountManager>? _logger;

        /// <summary>
        /// Serialises session work: the stored tokens rotate on every renewal, so two concurrent
        /// renewals would spend the same refresh token and only the first answer would arrive.
        /// Also keeps the cached access token consistent with the stored row.
        /// </summary>
        private readonly SemaphoreSlim _gate = new(1, 1);

        /// <summary>
        /// The access token the server handed out for the current session, kept in memory only.
        /// Null when no valid session is stored, or when the app has been closed since the last
        /// renewal.
        /// </summary>
        private long _accessSessionId;
        /// <summary>
        /// The cached token is handed out only while _accessSessionId equals the Id of the stored
        /// session, so a token left over from a replaced session is never returned.
        /// </summary>
        private string? _accessToken;
        /// <summary>
        /// Compared with the current time by AppAccountHelpers.IsAccessTokenFresh; it is meaningful
        /// only while _accessToken is non-null.
        /// </summary>
        private DateTimeOffset _accessTokenExpiresAt;

        /// <summary>
        /// Set once this app found the session gone for good. It may be read from other threads,
        /// so it is volatile - see <see cref="IsSessionEnded"/>.
        /// </summary>
        private volatile bool _sessionEnded;

        /// <summary>
        /// The logger is optional; every log call uses the null-conditional operator, so passing no
        /// logger only skips logging.
        /// </summary>
        public AppAccountManager(
            IAccountsApiClient accountsApiClient,
            IAccountSessionRepository sessionRepository,
            TimeProvider timeProvider,
            ILogger<AppAccountManager>? logger = null)
        {
            _accountsApiClient = accountsApiClient;
            _sessionRepository = sessionRepository;
            _timeProvider = timeProvider;
            _logger = logger;
        }

        /// <summary>
        /// Reads the repository directly without taking the gate, so it can run alongside a
        /// renewal; it returns null when no session is stored.
        /// </summary>
        public string? GetUsername()
        {
            return _sessionRepository.Get()?.Username;
        }

        /// <summary>
        /// Stays true until the next successful LogInAsync clears it; only GetAccessTokenAsync sets
        /// it, after the gate is released.
        /// </summary>
        public bool IsSessionEnded => _sessionEnded;

        /// <summary>
        /// Raised only by GetAccessTokenAsync, when the session is deleted for local expiry or a
        /// 401; LogOutAsync and a failed log-in never raise it.
        /// </summary>
        public event Action? SessionEnded;

        public async Task<AccountLogInResultDto> LogInAsync(
            Contracts.Requests.AppAccount.AccountLogInRequest request,
            CancellationToken cancellationToken = default)
        {
            // Runs before the gate is taken, so checking the request never waits behind a renewal.
            request.Validate();

            // If this wait is cancelled it throws before the try block, so the finally block never
            // releases a gate that was not acquired.
            await _gate.WaitAsync(cancellationToken);
            try
            {
                // The email is trimmed, while the password is sent exactly as typed.
                SiteApiResponseDto response = await _accountsApiClient.CreateSessionAsync(
                    new AccountLogInDto { Username = request.Email.Trim(), Password = request.Password },
                    cancellationToken);

                // A null result leaves any existing stored session and cached token untouched, so
                // a failed log-in does not sign out the current account.
                AccountSessionDto? session = AppAccountHelpers.ParseSession(response);
                if (session == null)
                {
                    _logger?.LogInformation("Account log-in failed: HTTP {StatusCode}", response.StatusCode);

                    return new AccountLogInResultDto
                    {
                        Error = AppAccountHelpers.GetLogInError(response)
                    };
                }

                // The new session replaces the stored one before the cache is pointed at it, so
                // the cache's session id matches the stored row's Id.
                _sessionRepository.Save(AppAccountHelpers.ToEntity(session));
                _accessSessionId = session.Id;
                _accessToken = session.AccessToken;
                _accessTokenExpiresAt = session.AccessTokenExpiresAt;
                // Clearing the flag lets IsSessionEnded report false again after someone signs
                // back in.
                _sessionEnded = false;

                _logger?.LogInformation("Account logged in (session {SessionId})", session.Id);

                return new AccountLogInResultDto { Username = session.Username };
            }
            finally
            {
                _gate.Release();
            }
        }

        public async Task LogOutAsync(CancellationToken cancellationToken = default)
        {
            await _gate.WaitAsync(cancellationToken);
            try
            {
                // The cache is cleared first, so no later GetAccessTokenAsync call can return the
                // old token, even if the server call below throws.
                _accessToken = null;

                AccountSessionEntity? session = _sessionRepository.Get();

                if (session == null)
                {
                    return;
                }

                // The caller's token only governs waiting for the gate; once started, the
                // server-side delete runs without cancellation.
                SiteApiResponseDto response = await _accountsApiClient.DeleteSessionAsync(
                    session.Id,
                    new AccountRefreshTokenDto { RefreshToken = session.RefreshToken },
                    CancellationToken.None);

                // The local session is removed whatever the server answered.
                _sessionRepository.Delete();

                // The status code is logged but not acted on, because the local session has
                // already been removed.
                _logger?.LogInformation(
                    "Account logged out (session {SessionId}, HTTP {StatusCode})",
                    session.Id, response.StatusCode);
            }
            finally
            {
                _gate.Release();
            }
        }

        /// <summary>
        /// Serves the cached access token when it fits. Otherwise it rotates the refresh token and
        /// returns the new access token, or reports why the caller must log in or wait. Passing the
        /// token a request was just rejected with (rejectedAccessToken) skips the cache and forces
        /// a rotation, even if that token looks fresh.
        /// </summary>
        public async Task<AccountAccessTokenDto> GetAccessTokenAsync(
            string? rejectedAccessToken = null,
            CancellationToken cancellationToken = default)
        {
            // The session is read under the gate, but the event is not raised under it: a
            // subscriber calling back into the manager would take the gate again (and
            // SemaphoreSlim is not reentrant).
            bool ended = false;

            await _gate.WaitAsync(cancellationToken);
            try
            {
                // With no stored session the answer is NeedsLogIn and nothing is deleted. Because
                // ended stays false, SessionEnded is not raised.
                AccountSessionEntity? session = _sessionRepository.Get();
                if (session == null)
                {
                    _accessToken = null;

                    return new AccountAccessTokenDto
                    {
                        NeedsLogIn = true,
                        Error = ValidationCodes.AppAccountValidationCodes.SessionEnded.GetValidationMessage()
                    };
                }

                // A single reading of the clock serves both the access-token freshness check and
                // the refresh-token expiry check, so both decisions agree.
                DateTimeOffset now = _timeProvider.GetUtcNow();

                string? cachedAccessToken = _accessToken;
                // All four must hold. For example, if the stored session's Id is 7 but the cache
                // was filled for session 6, the cache is skipped and a rotation follows.
                if (cachedAccessToken != null
                    && _accessSessionId == session.Id
                    && cachedAccessToken != rejectedAccessToken
                    && AppAccountHelpers.IsAccessTokenFresh(_accessTokenExpiresAt, now))
                {
                    return new AccountAccessTokenDto { AccessToken = cachedAccessToken };
                }

                // The cached access token is never written to disk, so once the app is closed the
                // stored session has to carry the caller again.
                _accessToken = null;

                // Local truth first: once the refresh token has expired the server would answer
                // 401 anyway, so there is nothing to gain by asking it.
                if (now >= session.RefreshTokenExpiresAt)
                {
                    // The stored session is deleted and ended is set, so the finally block raises
                    // SessionEnded once the gate is free.
                    _sessionRepository.Delete();
                    ended = true;

                    _logger?.LogInformation("Account session {SessionId} expired", session.Id);

                    return new AccountAccessTokenDto
                    {
                        NeedsLogIn = true,
                        Error = ValidationCodes.AppAccountValidationCodes.SessionExpired.GetValidationMessage()
                    };
                }

                // Not cancellable: if it were, an abandoned rotation could lose the answer that
                // carries the new refresh token, while the server has already spent the old one.
                SiteApiResponseDto response = await _accountsApiClient.RefreshSessionAsync(
                    session.Id,
                    new AccountRefreshTokenDto { RefreshToken = session.RefreshToken },
                    CancellationToken.None);

                // A 401 to the rotation is the site's verdict that the session has ended.
                if (response.StatusCode == 401)
                {
                    // Same outcome as local expiry: the session is deleted, the caller is told to
                    // log in, and SessionEnded is raised after release.
                    _sessionRepository.Delete();
                    ended = true;

                    _logger?.LogInformation("Account session {SessionId} ended by the server", session.Id);

                    return new AccountAccessTokenDto
                    {
                        NeedsLogIn = true,
                        Error = ValidationCodes.AppAccountValidationCodes.SessionExpired.GetValidationMessage()
                    };
                }

                // Any failure other than 401 keeps the stored session and leaves the cache empty,
                // so the next call tries the rotation again. IsUnreachable tells the caller
                // whether the site could not be reached.
                AccountSessionDto? refreshed = AppAccountHelpers.ParseSession(response);
                if (refreshed == null)
                {
                    _logger?.LogWarning(
                        "Account session {SessionId} refresh failed: HTTP {StatusCode}",
                        session.Id, response.StatusCode);

                    return new AccountAccessTokenDto
                    {
                        IsUnreachable = AppAccountHelpers.IsUnreachable(response),
                        Error = AppAccountHelpers.GetRefreshError(response)
                    };
                }

                // The rotation answered, so the new refresh token is the usable one from here on.
                _sessionRepository.Save(AppAccountHelpers.ToEntity(refreshed));
                // The cache is refilled from the rotated session, so calls within its freshness
                // window skip the server.
                _accessSessionId = refreshed.Id;
                _accessToken = refreshed.AccessToken;
                _accessTokenExpiresAt = refreshed.AccessTokenExpiresAt;

                return new AccountAccessTokenDto { AccessToken = refreshed.AccessToken };
            }
            finally
            {
                _gate.Release();

                // The flag is set before the event fires, so subscribers reading IsSessionEnded
                // already see true.
                if (ended)
                {
                    _sessionEnded = true;
                    SessionEnded?.Invoke();
                }
            }
        }

        /// <summary>
        /// Takes no gate and no token; it reports only whether AppAccountHelpers.IsUnreachable
        /// judges the ping answer reachable.
        /// </summary>
        public async Task<bool> IsReachableAsync(CancellationToken cancellationToken = default)
        {
            SiteApiResponseDto response = await _accountsApiClient.PingAsync(cancellationToken);

            return !AppAccountHelpers.IsUnreachable(response);
        }

        /// <summary>
        /// Neither takes the gate nor touches the stored session; it only asks the site to email a
        /// code.
        /// </summary>
        public async Task<AccountRegistrationResultDto> StartRegistrationAsync(
            Contracts.Requests.AppAccount.CreateAccountRequest request,
            CancellationToken cancellationToken = default)
        {
            request.Validate();

            SiteApiResponseDto response = await _accountsApiClient.CreateRegistrationAsync(
                new AccountRegistrationDto { Email = request.Email.Trim(), Password = request.Password },
                cancellationToken);

            // A registration id means the code was sent. Without one, the server's error is passed
            // back.
            long? registrationId = AppAccountHelpers.ParseRegistration(response);

            if (registrationId.HasValue)
            {
                _logger?.LogInformation(
                    "Account sign-up {RegistrationId}: code emailed", registrationId.Value);

                return new AccountRegistrationResultDto { RegistrationId = registrationId.Value };
            }

            _logger?.LogInformation("Account sign-up refused: HTTP {StatusCode}", response.StatusCode);

            return new AccountRegistrationResultDto { Error = AppAccountHelpers.GetServerError(response) };
        }

        public async Task<AccountLogInResultDto> CompleteRegistrationAsync(
            Contracts.Requests.AppAccount.VerifyAccountRequest request,
            CancellationToken cancellationToken = default)
        {
            request.Validate();

            SiteApiResponseDto response = await _accountsApiClient.VerifyRegistrationAsync(
                request.RegistrationId!.Value,
                new AccountVerificationDto { Code = request.Code.Trim() },
                cancellationToken);

            // Any status outside 200–299, such as 400 or 500, returns the server's error, and no
            // log-in is attempted.
            if (response.StatusCode is not (>= 200 and < 300))
            {
                _logger?.LogInformation(
                    "Account sign-up {RegistrationId}: code refused, HTTP {StatusCode}",
                    request.RegistrationId, response.StatusCode);

                return new AccountLogInResultDto { Error = AppAccountHelpers.GetServerError(response) };
            }

            _logger?.LogInformation("Account sign-up {RegistrationId}: done", request.RegistrationId);

            // Logs in with the same email and password. LogInAsync validates again and takes the
            // gate, which is safe because this method never holds it.
            return await LogInAsync(
                new Contracts.Requests.AppAccount.AccountLogInRequest
                {
                    Email = request.Email,
                    Password = request.Password
                },
                cancellationToken);
        }

        /// <summary>
        /// Fetches the signed-in account's licences, using an access token obtained through
        /// GetAccessTokenAsync.
        /// </summary>
        public async Task<AccountLicensesResultDto> GetLicensesAsync(CancellationToken cancellationToken = default)
        {
            (SiteApiResponseDto? response, AccountAccessTokenDto accessTokenResult) = await AppAccountHelpers
                .SendAuthorizedAsync(
                    GetAccessTokenAsync,
                    (accessToken, ct) => _accountsApiClient.GetMyLicensesAsync(accessToken, ct),
                    cancellationToken);

            // A null response means the request produced no answer. The outcome is then carried by
            // the token result, whose NeedsLogIn, IsUnreachable and Error are copied across.
            if (response == null)
            {
                return new AccountLicensesResultDto
                {
                    NeedsLogIn = accessTokenResult.NeedsLogIn,
                    IsUnreachable = accessTokenResult.IsUnreachable,
                    Error = accessTokenResult.Error
                };
            }

            return LicenseHelpers.ParseLicenses(response);
        }

        public async Task<AccountKeyCheckResultDto> CheckLicenseKeyAsync(
            string key,
            CancellationToken cancellationToken = default)
        {
            // The key is normalised once, before the request is built, and the same check object
            // is captured by the request delegate.
            var check = new AccountKeyCheckDto
            {
                Key = LicenseHelpers.NormalizeKey(key)
            };

            (SiteApiResponseDto? response, AccountAccessTokenDto accessTokenResult) = await AppAccountHelpers
                .SendAuthorizedAsync(
                    GetAccessTokenAsync,
                    (accessToken, ct) => _accountsApiClient.CheckLicenseAsync(check, accessToken, ct),
                    cancellationToken);

            // Same as for licences: without a response, the token result explains why.
            if (response == null)
            {
                return new AccountKeyCheckResultDto
                {
                    NeedsLogIn = accessTokenResult.NeedsLogIn,
                    IsUnreachable = accessTokenResult.IsUnreachable,
                    Error = accessTokenResult.Error
                };
            }

            // Any 2xx status means the key was accepted. Every other status is refused, with
            // IsUnreachable and the server's error passed on.
            if (response.StatusCode is >= 200 and < 300)
            {
                return new AccountKeyCheckResultDto { IsAccepted = true };
            }

            _logger?.LogInformation(
                "Account: the typed license key was refused, HTTP {StatusCode}", response.StatusCode);

            return new AccountKeyCheckResultDto
            {
                IsUnreachable = AppAccountHelpers.IsUnreachable(response),
                Error = AppAccountHelpers.GetServerError(response)
            };
        }

        /// <summary>
        /// Sends the usage report with an access token from GetAccessTokenAsync. A response is
        /// parsed by BetaUsageHelpers; without one, the token result's fields are returned.
        /// </summary>
        public async Task<BetaUsageReportResultDto> ReportBetaUsageAsync(
            BetaUsageReportDto report,
            CancellationToken cancellationToken = default)
        {
            (SiteApiResponseDto? response, AccountAccessTokenDto accessTokenResult) = await AppAccountHelpers
                .SendAuthorizedAsync(
                    GetAccessTokenAsync,
                    (accessToken, ct) => _accountsApiClient.SendBetaUsageAsync(report, accessToken, ct),
                    cancellationToken);

            if (response == null)
            {
                return new BetaUsageReportResultDto
                {
                    NeedsLogIn = accessTokenResult.NeedsLogIn,
                    IsUnreachable = accessTokenResult.IsUnreachable,
                    Error = accessTokenResult.Error
                };
            }

            // Turning the response into a result is left entirely to BetaUsageHelpers.ParseReport.
            return BetaUsageHelpers.ParseReport(response);
        }
    }
}
