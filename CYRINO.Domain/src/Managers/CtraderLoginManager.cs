/*
 * Handles the broker sign-in and keeps its saved tokens usable for account listing and connecting.
 * SignInAsync gets an authorization code through a loopback listener and exchanges it for tokens,
 * which it saves. GetAccountsAsync and CompleteConnectRequestAsync go through GetFreshTokenAsync,
 * which refreshes the saved token when needed and falls back to the old one on network errors.
 * Saving or clearing the own app signs the user out when the effective app's ClientId changes. The
 * token repository, which every path reads and writes, is the only shared state, and token writes
 * are serialized on _tokenGate.
 */
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Connection;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Ctrader;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class CtraderLoginManager(
    ICtraderAuthClient authClient,
    ICtraderApiClient ctraderClient,
    ICtraderCredentialsRepository credentials,
    ISettingsRepository settingsRepository,
    TimeProvider timeProvider,
    ILogger<CtraderLoginManager> logger)
    : ICtraderLoginManager {

    // Everything that rewrites the token (the refresh in GetFreshTokenAsync, the save in SignInAsync)
    // serializes on this gate.
    private readonly SemaphoreSlim _tokenGate = new(1, 1);

    /// <summary>
    /// Reads only local state and makes no broker call; with no saved token, IsSignedIn and
    /// CanTrade are both false.
    /// </summary>
    public CtraderLoginStatusDto GetStatus() {
        var token = credentials.GetToken();
        var builtInApp = credentials.GetBuiltInApp();
        var ownApp = credentials.GetOwnApp();

        return new CtraderLoginStatusDto {
            IsAppConfigured = CtraderAuthHelpers.GetEffectiveApp(ownApp, builtInApp) is not null,
            HasBuiltInApp = CtraderAuthHelpers.GetApp(builtInApp) is not null,
            UsesOwnApp = CtraderAuthHelpers.GetApp(ownApp) is not null,
            IsSignedIn = token is not null,
            CanTrade = token?.CanTrade ?? false,
            LastAccountId = settingsRepository.Get().CTrader.AccountId
        };
    }

    public async Task<IReadOnlyList<CtraderAccountDto>> SignInAsync(
        CtraderSignInRequest request,
        Func<Uri, Task> openBrowser,
        CancellationToken cancellationToken = default) {
        // GetApp runs first, so a missing app fails with AppNotConfigured before any listener is
        // opened or browser launched.
        var app = GetApp();

        // The sign-in waits for the broker's answer on the loopback port, so it needs its own timeout: without it
        // the request would hang for good while the caller has already closed the connect dialog.
        using var timeout = new CancellationTokenSource(CtraderConstants.SignInTimeout, timeProvider);
        // The wait for the code ends on whichever comes first, the caller's cancellation or the
        // sign-in timeout.
        using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeout.Token);

        logger.LogInformation("cTrader sign-in started ({Scope})", request.AllowTrading ? "trading" : "accounts");

        string code;
        CtraderTokenDto token;
        // Only a cancellation caused by the timeout becomes SignInTimedOut; a cancellation by the
        // caller passes through unchanged, and broker errors become SignInFailed with the broker's
        // message.
        try {
            // The listener waits on the app's redirect port, and the browser is opened through the
            // callback with the authorization URI, whose scope depends on AllowTrading.
            code = await authClient.ReceiveCodeAsync(app.RedirectPort,
                () => openBrowser(CtraderAuthHelpers.GetAuthorizationUri(app, request.AllowTrading)), linked.Token);
            // The exchange is given only the caller's token, so once the code has arrived the
            // sign-in timeout no longer cuts it off.
            token = await authClient.ExchangeCodeAsync(app, code, cancellationToken);
        } catch (OperationCanceledException) when (timeout.IsCancellationRequested) {
            logger.LogWarning("cTrader sign-in not finished in time");
            throw new DrabeTiaBadRequestException(ValidationCodes.CtraderValidationCodes.SignInTimedOut.GetValidationMessage());
        } catch (BrokerRequestException ex) {
            LogHelpers.LogCaught(logger, ex, LogLevel.Warning, nameof(SignInAsync));
            throw new DrabeTiaBadRequestException(
                ValidationCodes.CtraderValidationCodes.SignInFailed.GetValidationMessage(ex.Message));
        }

        await _tokenGate.WaitAsync(cancellationToken);
        try {
            // The entity stores whether trading was asked for and the time of issue; a later
            // refresh in GetFreshTokenAsync carries CanTrade over unchanged.
            credentials.SaveToken(token.ToEntity(request.AllowTrading, timeProvider.GetUtcNow()));
        } finally {
            _tokenGate.Release();
        }

        logger.LogInformation("cTrader sign-in done; tokens saved");

        // The new access token is used directly here, without going through GetFreshTokenAsync,
        // since it has just been issued.
        return await ctraderClient.GetAccountsAsync(app, token.AccessToken, cancellationToken);
    }

    public async Task<IReadOnlyList<CtraderAccountDto>> GetAccountsAsync(CancellationToken cancellationToken = default) {
        var app = GetApp();
        // Throws NotSignedIn when no token is saved, before any call to the broker.
        var token = await GetFreshTokenAsync(app, cancellationToken);

        return await ctraderClient.GetAccountsAsync(app, token.AccessToken, cancellationToken);
    }

    public async Task<BrokerConnectRequest> CompleteConnectRequestAsync(
        BrokerConnectRequest request,
        CancellationToken cancellationToken = default) {

        // Requests for other brokers, or without a cTrader part, go back as they came, so callers
        // can pass every connect request through here.
        if (request.Broker != BrokerKind.CTrader || request.CTrader is not { } ctrader) {
            return request;
        }

        // Zero or a negative id means no account was picked in the dialog.
        if (ctrader.AccountId <= 0) {
            throw new DrabeTiaBadRequestException(ValidationCodes.CtraderValidationCodes.AccountNotSelected.GetValidationMessage());
        }

        var app = GetApp();
        // The request below is built new, so of the incoming cTrader part only AccountId and
        // IsLive are kept.
        var token = await GetFreshTokenAsync(app, cancellationToken);

        // the access token and the app go into the connect request
        return new BrokerConnectRequest {
            Broker = BrokerKind.CTrader,
            CTrader = new CTraderConnectRequest {
                AccountId = ctrader.AccountId,
                IsLive = ctrader.IsLive,
                AccessToken = token.AccessToken,
                App = app
            }
        };
    }

    /// <summary>
    /// Returns null when no own app is saved; the secret is returned as stored.
    /// </summary>
    public CtraderOwnAppDto? GetOwnApp() {
        var app = credentials.GetOwnApp();

        return app is null ? null : new CtraderOwnAppDto {
            ClientId = app.ClientId,
            ClientSecret = app.ClientSecret,
            RedirectPort = app.RedirectPort
        };
    }

    public void SaveOwnApp(SaveCtraderOwnAppRequest request) {
        request.Validate();

        // The effective app is read before the change so the ClientId comparison further down can
        // tell whether the switch moved to a different app.
        var previousApp = CtraderAuthHelpers.GetEffectiveApp(credentials.GetOwnApp(), credentials.GetBuiltInApp());

        // A blank or whitespace ClientId clears the own app instead of saving it; otherwise the
        // ClientId and secret are trimmed before saving.
        if (string.IsNullOrWhiteSpace(request.ClientId)) {
            credentials.DeleteOwnApp();
            logger.LogInformation("cTrader own Open API app cleared; the built-in app is used");
        } else {
            credentials.SaveOwnApp(new CtraderAppEntity {
                ClientId = request.ClientId.Trim(),
                ClientSecret = request.ClientSecret.Trim(),
                RedirectPort = request.RedirectPort
            });

            logger.LogInformation("cTrader own Open API app saved");
        }

        var newApp = CtraderAuthHelpers.GetEffectiveApp(credentials.GetOwnApp(), credentials.GetBuiltInApp());

        // the tokens were issued for the old app — drop them, otherwise the refresh would fail with InvalidGrant
        if (previousApp?.ClientId != newApp?.ClientId && credentials.GetToken() is not null) {
            credentials.DeleteToken();
            logger.LogInformation("cTrader signed out: the Open API app changed");
        }
    }

    /// <summary>
    /// Only the tokens are removed; the saved apps stay, so signing in again needs no new setup.
    /// </summary>
    public void SignOut() {
        credentials.DeleteToken();
        logger.LogInformation("cTrader signed out; tokens deleted");
    }

    private CtraderAppDto GetApp() {
        return CtraderAuthHelpers.GetEffectiveApp(credentials.GetOwnApp(), credentials.GetBuiltInApp())
            ?? throw new DrabeTiaBadRequestException(
                ValidationCodes.CtraderValidationCodes.AppNotConfigured.GetValidationMessage());
    }

    /// <summary>
    /// The gate is held across the network refresh, so two callers never refresh at once; the
    /// second waits and then reads the token the first one saved.
    /// </summary>
    private async Task<CtraderTokenEntity> GetFreshTokenAsync(CtraderAppDto app, CancellationToken cancellationToken) {
        await _tokenGate.WaitAsync(cancellationToken);
        try {
            var token = credentials.GetToken()
                        ?? throw new DrabeTiaBadRequestException(
                            ValidationCodes.CtraderValidationCodes.NotSignedIn.GetValidationMessage());

            var now = timeProvider.GetUtcNow();
            if (!CtraderAuthHelpers.NeedsRefresh(token, now)) {
                return token;
            }

            try {
                // The CanTrade flag of the old token is carried over, since the refresh call does
                // not return the scope.
                var refreshed = (await authClient.RefreshAsync(app, token.RefreshToken, cancellationToken))
                    .ToEntity(token.CanTrade, now);

                credentials.SaveToken(refreshed);
                logger.LogInformation("cTrader access token refreshed");

                return refreshed;
            } catch (Exception exception) when ((exception is BrokerRequestException
                                                 or HttpRequestException or TaskCanceledException)
                                                && !cancellationToken.IsCancellationRequested) {
                // The network failed but the saved token may still be alive — keep working with it instead of
                // asking to sign in again. A cancelled request is the caller's choice.
                LogHelpers.LogCaught(logger, exception, LogLevel.Warning, nameof(GetFreshTokenAsync));

                // For example, if the refresh fails two minutes before ExpiresAt, the old token is
                // still returned; once ExpiresAt has passed, the user gets NotSignedIn.
                if (token.ExpiresAt > now) {
                    return token;
                }

                throw new DrabeTiaBadRequestException(
                    ValidationCodes.CtraderValidationCodes.NotSignedIn.GetValidationMessage());
            }
        } finally {
            _tokenGate.Release();
        }
    }
}
