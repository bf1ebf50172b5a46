/*
 * Holds the X session (auth token and ct0 cookie), the viewer's screen name, a source connection
 * status and the list of watched accounts with their own statuses. All of it is loaded from
 * settings in the constructor and written back through Save. Every field is guarded by one lock.
 * Network calls run outside the lock, and state is checked again afterwards because it may have
 * changed meanwhile. Changed is raised after the lock is released whenever visible state changes.
 * Status-only reports from ReportAccount and ReportSource raise Changed but are not persisted. The
 * API client's CSRF refresh event updates the stored ct0 of the matching session.
 */
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.X;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers
{
    public class XAccountManager : IXAccountManager
    {
        public XAccountManager(ISettingsRepository settingsRepository, IXApiClient xApiClient,
            TimeProvider timeProvider, ILogger<XAccountManager> logger)
        {
            _settingsRepository = settingsRepository;
            _xApiClient = xApiClient;
            _timeProvider = timeProvider;
            _logger = logger;

            // Settings are read synchronously here. The initial state is Connected exactly when a
            // stored session exists.
            var entity = settingsRepository.Get().X;

            _session = entity.ToSession();
            _screenName = entity.ScreenName;
            _accounts = entity.Accounts.Select(XHelpers.ToAccount).ToList();
            _state = _session == null ? XConnectionState.NotConnected : XConnectionState.Connected;

            // Keeps the stored ct0 in step when the API client obtains a new one; see
            // OnCsrfTokenRefreshed.
            xApiClient.CsrfTokenRefreshed += OnCsrfTokenRefreshed;
        }

        public event Action? Changed;


        /// <summary>
        /// With no session the state always reads NotConnected and any stale message is hidden,
        /// whatever _state holds.
        /// </summary>
        public XStatusDto GetStatus()
        {
            lock (_lock)
                return new XStatusDto
                {
                    State = _session == null ? XConnectionState.NotConnected : _state,
                    ScreenName = _screenName,
                    Message = _session == null ? null : _message,
                    RetryAt = _retryAt
                };
        }

        public IReadOnlyList<XAccountDto> GetAccounts()
        {
            // Each account is copied into a new DTO, so callers get a snapshot rather than the
            // live objects that ReportAccount mutates.
            lock (_lock)
                return [.. _accounts.Select(x => new XAccountDto
                {
                    ScreenName = x.ScreenName,
                    UserId = x.UserId,
                    Name = x.Name,
                    AvatarUrl = x.AvatarUrl,
                    State = x.State,
                    Message = x.Message,
                    LastReadAt = x.LastReadAt,
                    RetryAt = x.RetryAt
                })];
        }

        public XSessionDto? GetSession()
        {
            // Returns the live session object, whose Ct0 can later change through
            // OnCsrfTokenRefreshed.
            lock (_lock)
                return _session;
        }


        public async Task<XStatusDto> ConnectAsync(ConnectXRequest request, CancellationToken cancellationToken = default)
        {
            // Cookies are normalized before Validate runs, so validation checks the cleaned
            // values.
            request.AuthToken = XHelpers.NormalizeCookie(request.AuthToken, "auth_token");
            request.Ct0 = XHelpers.NormalizeCookie(request.Ct0, "ct0");

            request.Validate();

            // An empty ct0 after normalization is fetched from the API using the auth token. If
            // that call throws, nothing is stored.
            var session = new XSessionDto
            {
                AuthToken = request.AuthToken,
                Ct0 = request.Ct0.Length > 0
                    ? request.Ct0
                    : await _xApiClient.GetCsrfTokenAsync(request.AuthToken, cancellationToken)
            };

            string? screenName;

            // NotFound and ApiChanged from the screen-name lookup do not fail the connect; the
            // name stays null and RefreshScreenNameAsync can try again later. Any other error
            // propagates before any state changes.
            try
            {
                screenName = await _xApiClient.GetViewerScreenNameAsync(session, cancellationToken);
            }
            catch (XServiceException e) when (e.Kind is XErrorKind.NotFound or XErrorKind.ApiChanged)
            {
                _logger.LogCaught(e, LogLevel.Warning);
                screenName = null;
            }

            lock (_lock)
            {
                _session = session;
                _screenName = screenName;
                _state = XConnectionState.Connected;
                _message = null;
                _retryAt = null;

                // A new session invalidates every account's previous status, so each goes back to
                // New with no message or retry time.
                foreach (XAccountDto account in _accounts)
                    ResetAccount(account);

                Save();
            }

            _logger.LogInformation("X connected as @{ScreenName}", screenName ?? "?");
            // Raised outside the lock so handlers do not run while it is held.
            Changed?.Invoke();

            // GetStatus takes the lock again, so the returned status can already include changes
            // made after this connect.
            return GetStatus();
        }

        /// <summary>
        /// Clears the session and status but keeps the account list, resetting each account to New.
        /// </summary>
        public void Disconnect()
        {
            lock (_lock)
            {
                _session = null;
                _screenName = null;
                _state = XConnectionState.NotConnected;
                _message = null;
                _retryAt = null;

                foreach (XAccountDto account in _accounts)
                    ResetAccount(account);

                Save();
            }

            _logger.LogInformation("X disconnected");
            Changed?.Invoke();
        }


        public async Task<XAccountDto> AddAccountAsync(AddXAccountRequest request, CancellationToken cancellationToken = default)
        {
            request.Handle = XHelpers.NormalizeHandle(request.Handle);

            request.Validate();

            XSessionDto session;

            // Duplicate, the cap of 50 accounts and the need for a session are all checked before
            // the network call. The session is copied out so the lookup can run unlocked.
            lock (_lock)
            {
                if (_accounts.Any(x => XHelpers.IsSameHandle(x.ScreenName, request.Handle)))
                    throw new DrabeTiaBadRequestException(
                        XValidationCodes.HandleAlreadyAdded.GetValidationMessage(request.Handle));

                if (_accounts.Count >= 50)
                    throw new DrabeTiaBadRequestException(
                        XValidationCodes.TooManyAccounts.GetValidationMessage(50));

                session = _session ?? throw new DrabeTiaBadRequestException(
                    XValidationCodes.NoAuthTokenForAccount.GetValidationMessage());
            }

            XUserDto user = await _xApiClient.GetUserAsync(session, request.Handle, cancellationToken);

            XAccountDto account = user.ToAccount();

            // A protected account is still added, but it starts Paused with an explanatory
            // message.
            if (user.IsProtected)
            {
                account.State = XAccountState.Paused;
                account.Message = XValidationCodes.AccountIsProtected.GetValidationMessage(user.ScreenName);
            }

            lock (_lock)
            {
                // Checked again with the screen name the API returned, because another add may
                // have finished during the lookup, or the typed handle may differ from the
                // canonical name.
                if (_accounts.Any(x => XHelpers.IsSameHandle(x.ScreenName, account.ScreenName)))
                    throw new DrabeTiaBadRequestException(
                        XValidationCodes.HandleAlreadyAdded.GetValidationMessage(account.ScreenName));

                _accounts.Add(account);
                Save();
            }

            Changed?.Invoke();

            return account;
        }

        public void RemoveAccount(string screenName)
        {
            lock (_lock)
            {
                // When no account matches, nothing is saved and Changed is not raised.
                if (_accounts.RemoveAll(x => XHelpers.IsSameHandle(x.ScreenName, screenName)) == 0)
                    return;

                Save();
            }

            Changed?.Invoke();
        }

        /// <summary>
        /// Updates one account's status in memory only. An Active report always stamps LastReadAt,
        /// but Changed fires only when state, message or retry time actually differ. For example,
        /// repeated Active reports with no message move LastReadAt each time and raise Changed only
        /// once.
        /// </summary>
        public void ReportAccount(string screenName, XAccountState state, string? message = null,
            DateTimeOffset? retryAt = null)
        {
            lock (_lock)
            {
                XAccountDto? account = _accounts.FirstOrDefault(x => XHelpers.IsSameHandle(x.ScreenName, screenName));

                if (account == null)
                    return;

                if (state == XAccountState.Active)
                    account.LastReadAt = _timeProvider.GetUtcNow();

                if (account.State == state && account.Message == message && account.RetryAt == retryAt)
                    return;

                account.State = state;
                account.Message = message;
                account.RetryAt = retryAt;
            }

            Changed?.Invoke();
        }

        /// <summary>
        /// Fills in a display name only while the stored one is empty, and never overwrites one.
        /// Blank names are ignored.
        /// </summary>
        public void ReportAccountName(string screenName, string? name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return;

            lock (_lock)
            {
                XAccountDto? account = _accounts.FirstOrDefault(x => XHelpers.IsSameHandle(x.ScreenName, screenName));

                if (account == null || account.Name.Length > 0)
                    return;

                account.Name = name;
                Save();
            }

            Changed?.Invoke();
        }

        public async Task RefreshScreenNameAsync(CancellationToken cancellationToken = default)
        {
            XSessionDto session;

            lock (_lock)
            {
                // Tries at most once per auth token. The token is recorded before the call, so a
                // failed lookup is not repeated until a different token is connected.
                if (_session == null || _screenName != null || _screenNameTriedFor == _session.AuthToken)
                    return;

                session = _session;
                _screenNameTriedFor = session.AuthToken;
            }

            string? screenName;

            try
            {
                screenName = await _xApiClient.GetViewerScreenNameAsync(session, cancellationToken);
            }
            catch (XServiceException e)
            {
                _logger.LogCaught(e, LogLevel.Warning);
                return;
            }

            lock (_lock)
            {
                // The result is discarded if the session was replaced or a screen name was set
                // while the call ran.
                if (_session?.AuthToken != session.AuthToken || _screenName != null)
                    return;

                _screenName = screenName;
                Save();
            }

            _logger.LogInformation("X connected as @{ScreenName}", screenName);
            Changed?.Invoke();
        }


        /// <summary>
        /// Ignored without a session. NotConnected cannot be reported here, so only Disconnect or a
        /// missing session produces that state.
        /// </summary>
        public void ReportSource(XConnectionState state, string? message = null, DateTimeOffset? retryAt = null)
        {
            lock (_lock)
            {
                if (_session == null || state == XConnectionState.NotConnected)
                    return;

                if (_state == state && _message == message && _retryAt == retryAt)
                    return;

                _state = state;
                _message = message;
                _retryAt = retryAt;
            }

            Changed?.Invoke();
        }


        private void OnCsrfTokenRefreshed(XSessionDto session)
        {
            lock (_lock)
            {
                // Only a refresh for the current auth token is applied. The ct0 is written into
                // the live session object and persisted.
                if (_session == null || _session.AuthToken != session.AuthToken)
                    return;

                _session.Ct0 = session.Ct0;
                Save();
            }
        }

        /// <summary>
        /// Read-modify-write of the whole settings entity that replaces only its X part. Every
        /// caller holds _lock while calling it.
        /// </summary>
        private void Save()
        {
            SettingsEntity entity = _settingsRepository.Get();

            entity.X = XHelpers.ToEntity(_session, _screenName, _accounts);

            _settingsRepository.Save(entity);
        }

        private static void ResetAccount(XAccountDto account)
        {
            account.State = XAccountState.New;
            account.Message = null;
            account.RetryAt = null;
        }


        private readonly ISettingsRepository _settingsRepository;
        private readonly IXApiClient _xApiClient;
        private readonly TimeProvider _timeProvider;
        private readonly ILogger<XAccountManager> _logger;
        private readonly Lock _lock = new();
        private readonly List<XAccountDto> _accounts;
        private XSessionDto? _session;
        private string? _screenName;
        private XConnectionState _state;
        private string? _message;
        private DateTimeOffset? _retryAt;
        /// <summary>
        /// The auth token for which RefreshScreenNameAsync last attempted a lookup.
        /// </summary>
        private string? _screenNameTriedFor;
    }
}
