/*
 * Sends account-service requests with an access token and retries once with a renewed token when
 * the server answers 401. It also turns response bodies into session, registration and license
 * DTOs, returning null for a non-success status or malformed JSON. Failed responses become
 * user-facing messages built from validation codes. Every error helper asks GetUnreachableError
 * first, so a timeout or a missing status code takes precedence over any status-specific text.
 */
#region

using System.Text.Json;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums.ValidationCodes;
using Extensions = DrabeTia.Validation.Contracts.Extensions;

#endregion

namespace CYRINO.Contracts.Helpers;

public static class AppAccountHelpers
{
    /// <summary>
    /// Web defaults read camelCase property names case-insensitively, so the DTOs match the
    /// service's JSON without attributes.
    /// </summary>
    static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// The first token request passes null; only after a 401 is the rejected token passed back to
    /// getAccessToken. At most one retry happens, so a second 401 is returned to the caller as is.
    /// A null response means no usable token was obtained, and the returned token still lets the
    /// caller see why.
    /// </summary>
    public static async Task<(SiteApiResponseDto Response, AccountAccessTokenDto? Token)> SendAuthorizedAsync(Func<string?, CancellationToken, Task<AccountAccessTokenDto>> getAccessToken, Func<string, CancellationToken, Task<SiteApiResponseDto>> send, CancellationToken cancellationToken)
    {
        var token = await getAccessToken(null, cancellationToken);
        var accessToken = token.AccessToken;
        if (accessToken == null)
            return (null, token);

        var response = await send(accessToken, cancellationToken);
        // Only 401 triggers renewal; every other status, including 403, is returned directly.
        if (response.StatusCode != 401) return (response, token);

        token = await getAccessToken(accessToken, cancellationToken);
        var renewed = token.AccessToken;
        // The cast gives the null branch the same tuple type as the send branch, which the
        // conditional operator needs.
        return renewed == null ? ((SiteApiResponseDto Response, AccountAccessTokenDto? Token))(null, token) : (await send(renewed, cancellationToken), token);
    }

    /// <summary>
    /// Returns a session only for a 2xx status whose body has a positive Id and non-blank access
    /// token, refresh token and username; anything else, including a JSON error, yields null.
    /// </summary>
    public static AccountSessionDto? ParseSession(SiteApiResponseDto response)
    {
        if (response.StatusCode is not (>= 200 and < 300)) return null;
        try
        {
            var session = JsonSerializer.Deserialize<AccountSessionDto>(response.Body, JsonOptions);
            return session is { Id: > 0 }
                   && !string.IsNullOrWhiteSpace(session.AccessToken)
                   && !string.IsNullOrWhiteSpace(session.RefreshToken)
                   && !string.IsNullOrWhiteSpace(session.Username)
                ? session
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// The access token is not copied, so only the refresh token, its expiry, the Id and the
    /// username are persisted.
    /// </summary>
    public static AccountSessionEntity ToEntity(AccountSessionDto session)
    {
        return new AccountSessionEntity
        {
            Id                    = session.Id,
            RefreshToken          = session.RefreshToken,
            RefreshTokenExpiresAt = session.RefreshTokenExpiresAt,
            Username              = session.Username
        };
    }

    /// <summary>
    /// Treats the token as stale a margin ahead of its real expiry. For example, with expiry at
    /// 12:10 and margin M, it returns true while now is before 12:10 − M, and false from that
    /// instant on.
    /// </summary>
    public static bool IsAccessTokenFresh(DateTimeOffset expiresAt, DateTimeOffset now)
    {
        return now < expiresAt - AppAccountConstants.AccessTokenRefreshMargin;
    }

    public static bool IsUnreachable(SiteApiResponseDto response)
    {
        return response.StatusCode == null;
    }

    /// <summary>
    /// A timeout wins even if a status code is present. The timeout message shows the configured
    /// timeout rounded to whole seconds, so 30.0 becomes "30". With no status and no error text, it
    /// reports "no answer".
    /// </summary>
    public static string? GetUnreachableError(SiteApiResponseDto response)
    {
        return response.IsTimedOut
            ? Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_008, AppAccountConstants.RequestTimeout.TotalSeconds.ToString("0"))
            : response.StatusCode != null
                ? null
                : Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_009, string.IsNullOrWhiteSpace(response.Error) ? "no answer" : response.Error.Trim());
    }

    public static string GetLogInError(SiteApiResponseDto response)
    {
        var unreachable = GetUnreachableError(response);
        if (unreachable != null) return unreachable;

        switch (response.StatusCode)
        {
            // A 400 with no parseable messages breaks out to the generic status-code message.
            case 400/*BadRequest*/:
            {
                var messages = TicketHelpers.ParseErrorMessages(response.Body);
                if (messages is
                    {
                        Count: > 0
                    })
                    return string.Join("\n", messages);
                break;
            }
            case 401/*Unauthorized*/ or 403/*Forbidden*/:
                return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_005);
            case 429/*TooManyRequests*/:
                return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_007, FormatWait(response.RetryAfter ?? AppAccountConstants.DefaultRetryAfter));
            // A success status reaching this method gets its own message rather than the generic
            // one.
            case >= 200 and < 300:
                return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_011);
        }

        return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_010, response.StatusCode);
    }

    public static string GetRefreshError(SiteApiResponseDto response)
    {
        var unreachable = GetUnreachableError(response);
        if (unreachable != null) return unreachable;
        return response.StatusCode is (>= 200 and < 300) ? Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_011) : Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_010, response.StatusCode);
    }

    public static string GetServerError(SiteApiResponseDto response)
    {
        var unreachable = GetUnreachableError(response);
        if (unreachable != null) return unreachable;

        var messages = TicketHelpers.ParseErrorMessages(response.Body);
        switch (response.StatusCode)
        {
            case 400:
                if (messages.Count > 0)
                    return string.Join("\n", messages);
                break;
            case 429:
                if (messages.Count > 0)
                    return string.Join("\n", messages);

                return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_016, FormatWait(response.RetryAfter ?? AppAccountConstants.DefaultRetryAfter));
            case >= 200 and < 300:
                return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_011);
        }

        return Extensions.GetValidationMessage(AppAccountValidationCodes.AVC_010, response.StatusCode);
    }

    /// <summary>
    /// Yields the new Id only for a 2xx status and a positive Id; zero, negative, missing or
    /// malformed values give null.
    /// </summary>
    public static long? ParseRegistration(SiteApiResponseDto response)
    {
        if (response.StatusCode is not (>= 200 and < 300)) return null;
        try
        {
            var registration = JsonSerializer.Deserialize<AccountRegistrationDto>(response.Body, JsonOptions);
            return registration?.Id is not > 0 ? null : registration.Id;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    public static List<AccountLicenseDto>? ParseLicenses(SiteApiResponseDto response)
    {
        // Only exactly 200 counts here, unlike the 2xx range used by the other parsers. Null
        // entries and entries with blank keys are dropped, so an all-invalid list becomes empty
        // rather than null.
        if (response.StatusCode != 200) return null;
        try
        {
            var licenses = JsonSerializer.Deserialize<List<AccountLicenseDto>>(response.Body, JsonOptions);
            return licenses?.Where(x => x != null && !string.IsNullOrWhiteSpace(x.Key)).Select(x => x).ToList();
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null for a null list, an empty list, or one where every key is blank.
    /// </summary>
    public static AccountLicenseDto? SelectLicense(IReadOnlyList<AccountLicenseDto>? licenses)
    {
        return licenses?.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.Key));
    }

    /// <summary>
    /// Always rounds up, so the wait shown is never shorter than the real one. For example, 90 s is
    /// 1.5 minutes, which becomes "2 minutes". 59.2 s stays under a minute and becomes "60
    /// seconds". Zero or negative waits show "1 second", and 61 minutes becomes "about 2 hours".
    /// </summary>
    public static string FormatWait(TimeSpan wait)
    {
        if (wait < TimeSpan.FromMinutes(1))
        {
            var seconds = Math.Max(1, (int)Math.Ceiling(wait.TotalSeconds));
            return seconds == 1 ? "1 second" : $"{seconds} seconds";
        }

        if (wait < TimeSpan.FromHours(1))
        {
            var minutes = (int)Math.Ceiling(wait.TotalMinutes);
            return minutes == 1 ? "1 minute" : $"{minutes} minutes";
        }

        var hours = (int)Math.Ceiling(wait.TotalHours);
        return hours == 1 ? "about 1 hour" : $"about {hours} hours";
    }
}
