/*
 * Builds a support ticket from a validated request, optionally attaching the newest message-log
 * lines trimmed to a 65536-character description, and sends it with the account's access token. On
 * a 401 response it refreshes the token once and retries; a second 401 logs the user out. The
 * result carries either the created ticket's number and URL, a send error, or a sign-in
 * requirement. Apart from request validation, only an oversized description throws.
 */
using System.Runtime.InteropServices;
using DrabeTia.Exceptions;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.Tickets;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IProcesses;
using CYRINO.Contracts.Requests.Tickets;

namespace CYRINO.Domain.Managers;

/// <inheritdoc cref="ITicketManager"/>
public class TicketManager : ITicketManager
{
    // Private fields //

    private ISupportApiClient _supportApiClient;

    private IAppAccountManager _appAccountManager;

    private IMessageLogManager _messageLogManager;

    private IAppUpdater _appUpdater;

    // Constructors //

    public TicketManager(
        ISupportApiClient supportApiClient,
        IAppAccountManager appAccountManager,
        IMessageLogManager messageLogManager,
        IAppUpdater appUpdater) : base()
    {
        _supportApiClient = supportApiClient;
        _appAccountManager = appAccountManager;
        _messageLogManager = messageLogManager;
        _appUpdater = appUpdater;
    }

    // Public methods //

    /// <inheritdoc cref="ITicketManager.CreateAsync"/>
    public async Task<TicketResultDto> CreateAsync(
        CreateTicketRequest request,
        CancellationToken cancellationToken = default)
    {
        // Invalid requests throw here, before any log lines are read or anything is sent.
        request.Validate();

        var platform = $"{RuntimeInformation.OSDescription} ({RuntimeInformation.OSArchitecture})";
        var environment = $"Limitless Workstation {_appUpdater.CurrentVersion} on {platform}";
        // Don't ship attached logs that would exceed the site's accepted description size.
        var (description, droppedLogLines) = TicketHelpers.BuildBody(
            request,
            environment,
            request.AttachLogs ? GetLogLines(request.LogLineCount) : null,
            65536);

        // BuildBody drops log lines to stay within the limit and reports how many it dropped; if
        // the body is still too long, the request is rejected.
        if (description.Length > 65536)
        {
            throw new DrabeTiaBadRequestException(
                TicketValidationCodes.AttachedLogsTooLarge.GetValidationMessage(65536));
        }

        var ticket = TicketHelpers.ToSupportTicket(request, description, _appUpdater.CurrentVersion, platform);
        var result = new TicketResultDto { DroppedLogLines = droppedLogLines };
        // This is captured before the token call, so a user who had signed in can be told to sign
        // in again, unlike one who never signed in.
        var attemptedSend = _appAccountManager.GetUsername() != null;
        var tokenResult = await _appAccountManager.GetAccessTokenAsync(cancellationToken: cancellationToken);
        SiteApiResponseDto? response = null;

        // Without a token, response stays null and the token result's error is reported.
        if (tokenResult.AccessToken != null)
        {
            response = await _supportApiClient.CreateTicketAsync(ticket, tokenResult.AccessToken, cancellationToken);

            if (response.StatusCode == 401)
            {
                // Expired or revoked; refresh once and retry before treating sign-in as required.
                tokenResult = await _appAccountManager.GetAccessTokenAsync(tokenResult.AccessToken, cancellationToken);

                if (tokenResult.AccessToken != null)
                {
                    response = await _supportApiClient.CreateTicketAsync(ticket, tokenResult.AccessToken, cancellationToken);

                    if (response?.StatusCode == 401)
                    {
                        // The refreshed token was rejected too; drop it so the user sees signed out.
                        await _appAccountManager.LogOutAsync(cancellationToken);
                        // This synthetic result makes the null-response branch below report that
                        // sign-in is required.
                        tokenResult = new AccountAccessTokenDto
                        {
                            NeedsLogIn = true,
                            Error = TicketValidationCodes.SiteSignInRequired.GetValidationMessage()
                        };
                        response = null;
                    }
                }
                else
                {
                    // The refresh yielded no token, so the refreshed result's NeedsLogIn and Error
                    // are reported.
                    response = null;
                }
            }
        }

        if (response == null)
        {
            result.NeedsLogIn = tokenResult.NeedsLogIn;
            // For example, a known username with NeedsLogIn set gives the SiteSignInRequired
            // message; otherwise the token call's own error is passed through.
            result.Error = tokenResult.NeedsLogIn && attemptedSend
                ? TicketValidationCodes.SiteSignInRequired.GetValidationMessage()
                : tokenResult.Error;

            return result;
        }

        // Any non-401 response ends up here: a parsed ticket fills Number and Url, and anything
        // else becomes a send error.
        if (TicketHelpers.ParseCreatedTicket(response) is (var number, var url))
        {
            result.Number = number;
            result.Url = url;
        }
        else
        {
            result.Error = TicketHelpers.GetSendError(response);
        }

        return result;
    }

    /// <inheritdoc cref="ITicketManager.GetLogLines"/>
    public IReadOnlyList<string> GetLogLines(
        int lineCount)
    {
        // The count is clamped with Math.Max, so a negative count gives an empty list; a count of
        // 200 keeps only the newest 200 entries.
        return _messageLogManager.GetAll()
            .TakeLast(Math.Max(0, lineCount))
            .Select(TicketHelpers.FormatLogLine)
            .ToList();
    }
}
