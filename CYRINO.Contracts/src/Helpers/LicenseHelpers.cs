using System;
using System.Linq;
using System.Text.Json;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.License;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// How a key and an activation are worked out — the license's whole decision, in one place.
///
/// The state, the countdown, the warning and the continue check all come from what the
/// client was last told and the date on this machine.
/// </summary>
public static class LicenseHelpers
{
    public static string NormalizeKey(string? key) => key?.Trim() ?? string.Empty;

    public static AccountLicensesResultDto ParseLicenses(SiteApiResponseDto response)
    {
        var licenses = AppAccountHelpers.ParseLicenses(response);
        return new AccountLicensesResultDto { Licenses = licenses, NeedsLogIn = response.StatusCode == 401, IsUnreachable = AppAccountHelpers.IsUnreachable(response), Error = licenses is null ? AppAccountHelpers.GetServerError(response) : null };
    }

    /// <summary>The prefix plus the last four characters, never the secret. Empty when there is no key.</summary>
    public static string MaskKey(string? key)
    {
        var normalized = NormalizeKey(key);

        if (normalized.Length == 0)
            return string.Empty;

        // With eight characters or fewer, a prefix plus the last four would show most of the key,
        // so nothing of it is shown.
        if (normalized.Length <= 8)
            return "***";

        // The prefix stays — it says *which* key this is, which is the whole point of
        // showing anything at all on the settings page.
        return $"{GetKeyPrefix(normalized)}***{normalized[^4..]}";
    }

    /// <summary>
    /// The leading prefix of a key — "LW" or "LT" with the '-' or '_' after it, else the part
    /// up to an underscore within the first eight characters — or empty when there isn't
    /// one, e.g. a token copied off the dashboard.
    /// </summary>
    public static string GetKeyPrefix(string key)
    {
        foreach (var prefix in new[] { "LW", "LT" })
        {
            // Requiring a character after the prefix keeps the index below in range. For example,
            // "LT" alone has no separator, while "lt-abc" gives "lt-" with its original case.
            if (key.Length > prefix.Length
                && key.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)
                && (key[prefix.Length] == '-' || key[prefix.Length] == '_'))
            {
                return key[..(prefix.Length + 1)];
            }
        }

        var separator = key.IndexOf('_');

        // The underscore must not be the first character and must sit within the first nine. For
        // example, "abc_def" gives "abc_".
        return separator is > 0 and <= 8 ? key[..(separator + 1)] : string.Empty;
    }

    /// <summary>True when this machine has been activated against a key.</summary>
    public static bool HasActivation(LicenseEntity? license) =>
        license != null
        && !string.IsNullOrEmpty(license.Key)
        && !string.IsNullOrEmpty(license.ActivationId);

    /// <summary>True when both keys are the same key, however they're formatted.</summary>
    public static bool IsSameKey(string? a, string? b) =>
        NormalizeKey(a).Length > 0 && string.Equals(NormalizeKey(a), NormalizeKey(b), StringComparison.Ordinal);

    /// <summary>
    /// True when this activation belongs to <paramref name="username"/> — the account that
    /// activated it. A different account on the same machine is not this user's license.
    /// </summary>
    public static bool BelongsTo(LicenseEntity? license, string? username) =>
        HasActivation(license)
        && !string.IsNullOrWhiteSpace(username)
        && string.Equals(license!.AccountUsername?.Trim(), username.Trim(), StringComparison.OrdinalIgnoreCase);

    /// <summary>The friendly name the server files this machine under.</summary>
    public static string GetLabel(string? machineName)
    {
        var label = machineName?.Trim();

        if (string.IsNullOrEmpty(label))
            return "Limitless Workstation";

        // Longer names are cut to 100 characters.
        return label.Length > 100 ? label[..100] : label;
    }

    /// <summary>True when a GUID-shaped organization id has actually been set.</summary>
    public static bool IsConfigured(string organizationId) =>
        Guid.TryParse(organizationId, out var id) && id != Guid.Empty;

    /// <summary>
    /// True when the server's answer settles the key for good: revoked, disabled, unknown
    /// to the server, or expired. Grace doesn't stretch over them.
    /// </summary>
    public static bool IsDefinitive(LicenseCheckOutcome outcome) =>
        outcome is LicenseCheckOutcome.Revoked
            or LicenseCheckOutcome.Disabled
            or LicenseCheckOutcome.NotFound
            or LicenseCheckOutcome.Expired;

    /// <summary>True when this state is licensed — cached or reported.</summary>
    public static bool IsLicensed(LicenseState state) =>
        state is LicenseState.Active or LicenseState.GracePeriod;

    // --- the answer --------------------------------------------------------------------
    //
    // What the three calls mean, once. They translate a raw response only: they never
    // touch the database and they never read another field of the row, so what the
    // server said about the key now, at this moment — never what was remembered before.

    /// <summary>Works out a key against this machine. Always <see cref="LicenseCheckResultDto.Outcome"/>-bearing: a failure to reach the server is <see cref="LicenseCheckOutcome.Unreachable"/>, never a thrown exception.</summary>
    public static LicenseCheckResultDto ParseActivation(LicenseApiResponseDto response)
    {
        if (response.StatusCode is not { } status)
            return Unreachable(response);

        if (status == 200)
        {
            // 200 without an id is not an activation — it's a server talking nonsense.
            // It reads as unreachable and, through grace, is retried later, rather than
            // being believed.
            var id = ReadString(response.Body, "id");

            return string.IsNullOrEmpty(id)
                ? Unreadable()
                : new LicenseCheckResultDto
                {
                    Outcome = LicenseCheckOutcome.Granted,
                    ActivationId = id,
                    ExpiresAt = ReadDate(response.Body, "license_key", "expires_at")
                };
        }

        if (status == 403)
        {
            // The 403's detail is the whole point: a full activation list and an expired
            // key are both 403s, and they need different advice — deactivate a machine,
            // or extend the key.
            var detail = ReadDetail(response.Body);

            // The match is on case-insensitive substrings of the detail text. "expired" is tested
            // first, so a detail containing both words reads as expired.
            return new LicenseCheckResultDto
            {
                Outcome = detail != null && detail.Contains("expired", StringComparison.OrdinalIgnoreCase)
                    ? LicenseCheckOutcome.Expired
                    : detail != null && detail.Contains("limit", StringComparison.OrdinalIgnoreCase)
                        ? LicenseCheckOutcome.ActivationLimitReached
                        : LicenseCheckOutcome.NotPermitted,
                Detail = detail
            };
        }

        return ParseError(response, status);
    }

    /// <summary>Asks the server whether the key still grants this activation.</summary>
    public static LicenseCheckResultDto ParseValidation(LicenseApiResponseDto response, DateTimeOffset now)
    {
        if (response.StatusCode is not { } status)
            return Unreachable(response);

        if (status != 200)
        {
            // A key past its term is a definitive answer, even though it arrives as a
            // 404 — so the report says so. Any other error keeps its own outcome.
            var outcome = ParseError(response, status);

            // An expired detail only upgrades a NotFound. A 404 without the ResourceNotFound
            // marker has already become unreachable and stays that way.
            return outcome.Outcome == LicenseCheckOutcome.NotFound && IsExpiredDetail(outcome.Detail)
                ? new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Expired, Detail = outcome.Detail }
                : outcome;
        }

        var licenseStatus = ReadString(response.Body, "status");

        if (licenseStatus == null)
            return Unreadable();

        if (string.Equals(licenseStatus, "revoked", StringComparison.Ordinal))
            return new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Revoked };

        if (string.Equals(licenseStatus, "disabled", StringComparison.Ordinal))
            return new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Disabled };

        // Any status other than the three known words is treated as unreadable, which means
        // unreachable, so grace covers it instead of a guess.
        if (!string.Equals(licenseStatus, "granted", StringComparison.Ordinal))
            return Unreadable();

        var expiry = ReadDate(response.Body, "expires_at");

        // A key that's past its date but happens to answer still isn't licensing.
        return expiry is { } parsed && parsed <= now
            ? new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Expired, ExpiresAt = expiry, Detail = "the key expired" }
            : new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Granted, ExpiresAt = expiry };
    }

    /// <summary>Reports this machine's activation as over. Any 2xx is done.</summary>
    public static LicenseCheckResultDto ParseDeactivation(LicenseApiResponseDto response)
    {
        if (response.StatusCode is not { } status)
            return Unreachable(response);

        return status is >= 200 and < 300
            ? new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Granted }
            : ParseError(response, status);
    }

    /// <summary>
    /// Writes a check's outcome onto the cached license. An outcome that says nothing about
    /// the key itself — an unreachable server, a refused or limited request — leaves the
    /// state as it was.
    /// </summary>
    public static void ApplyCheck(LicenseEntity license, LicenseCheckResultDto result, DateTimeOffset now)
    {
        license.LastCheckedAt = now;
        license.LastOutcome = result.Outcome;
        // A granted check clears the error, so the grace message later falls back to "no answer"
        // and never shows a stale failure.
        license.LastError = result.Outcome == LicenseCheckOutcome.Granted ? null : result.Detail;

        // Unreachable, rejected, not-permitted and limit outcomes match no case, so the state and
        // expiry are left unchanged. The check time and error above are still written.
        switch (result.Outcome)
        {
            case LicenseCheckOutcome.Granted:
                license.LastValidatedAt = now;
                license.ExpiresAt = result.ExpiresAt;
                license.State = LicenseState.Active;
                break;

            case LicenseCheckOutcome.Expired:
                // A 404-derived expired outcome carries no date, so the date already cached is
                // kept rather than cleared.
                license.ExpiresAt = result.ExpiresAt ?? license.ExpiresAt;
                license.State = LicenseState.Expired;
                break;

            case LicenseCheckOutcome.Revoked:
                license.State = LicenseState.Revoked;
                break;

            case LicenseCheckOutcome.Disabled:
                license.State = LicenseState.Disabled;
                break;

            case LicenseCheckOutcome.NotFound:
                license.State = LicenseState.Unlicensed;
                break;
        }
    }

    /// <summary>
    /// When the grace window closes — <see cref="LicenseEntity.LastValidatedAt"/> plus
    /// <see cref="LicenseConstants.GracePeriod"/>, cut short by expiry when the server told
    /// us a date. Null when this machine has never been validated: there is no licensed
    /// state, and therefore no grace, to speak of. Single source — every consumer reads
    /// this rather than rederiving.
    /// </summary>
    public static DateTimeOffset? GetGraceEndsAt(LicenseEntity? license)
    {
        if (license?.LastValidatedAt is not { } validatedAt)
            return null;

        // The window closes at the earlier of the two dates. For example, validated on day 0 with
        // a 7-day grace and an expiry on day 3, grace ends on day 3.
        var graceEndsAt = validatedAt + LicenseConstants.GracePeriod;

        return license.ExpiresAt is { } expiresAt && expiresAt < graceEndsAt
            ? expiresAt
            : graceEndsAt;
    }

    /// <summary>
    /// True once the date the server reported has passed, on this machine's clock alone —
    /// no call, no grace. The cached server ruling is not consulted. Null expiry reads
    /// as not past expiry: an open-ended key has nothing to pass.
    /// </summary>
    public static bool IsPastExpiry(LicenseEntity? license, DateTimeOffset now)
    {
        return license?.ExpiresAt is { } expiresAt && now >= expiresAt;
    }

    /// <summary>
    /// True when a licensed key's <see cref="LicenseEntity.ExpiresAt"/> has fallen inside
    /// <see cref="LicenseConstants.ExpiryWarningLead"/>. A null expiry is not expiring
    /// soon — nothing was reported, so there is nothing coming.
    /// </summary>
    public static bool IsExpiringSoon(LicenseEntity? license, LicenseState state, DateTimeOffset now)
    {
        if (!IsLicensed(state) || license?.ExpiresAt is not { } expiresAt)
            return false;

        return expiresAt - now <= LicenseConstants.ExpiryWarningLead;
    }

    // --- state --------------------------------------------------------------------------

    /// <summary>
    /// Where this machine stands against the key, on this machine's clock. Never calls.
    ///
    /// Ordered. The first match wins:
    /// no activation → unlicensed; past the reported expiry →
    /// <see cref="LicenseState.Expired"/>; a cached unlicensed/revoked/disabled/expired
    /// stays that way; never validated, or past the grace window → unlicensed; a last
    /// ruling with any trouble behind it → grace period; otherwise active.
    ///
    /// Every state is therefore the server's own answer for the key, read again today —
    /// the cache only ever decides whether a state's remaining window is still open.
    /// </summary>
    public static LicenseState GetState(LicenseEntity? license, DateTimeOffset now)
    {
        if (!HasActivation(license))
            return LicenseState.Unlicensed;

        // This clock check runs before the cached state is read, so a key whose reported date has
        // passed reads as expired even when the last server ruling said granted.
        if (IsPastExpiry(license, now))
            return LicenseState.Expired;

        // Cached definitive states are kept as they are. Only a granted check, which sets the
        // state back to active, moves the machine out of them.
        if (license!.State is LicenseState.Unlicensed or LicenseState.Revoked or LicenseState.Disabled or LicenseState.Expired)
            return license.State;

        // Grace is measured from the last successful validation, so a run of unreachable answers
        // can only use the window left since then. Once it closes, the machine is unlicensed until
        // a check comes back granted.
        if (GetGraceEndsAt(license) is not { } graceEndsAt || now >= graceEndsAt)
            return LicenseState.Unlicensed;

        // A last outcome other than granted means the most recent check failed without settling
        // the key, so the machine stays licensed but is reported as being in grace. A null
        // outcome, where no check has been recorded, reads as active.
        return license.LastOutcome is not null and not LicenseCheckOutcome.Granted
            ? LicenseState.GracePeriod
            : LicenseState.Active;
    }

    /// <summary>Everything the settings page needs from a license, for when it doesn't feel like being asked again.</summary>
    public static LicenseStatusDto ToStatus(LicenseEntity? license, DateTimeOffset now)
    {
        var state = GetState(license, now);

        return new LicenseStatusDto
        {
            State = state,
            IsLicensed = IsLicensed(state),
            HasKey = HasActivation(license),
            MaskedKey = MaskKey(license?.Key),
            Label = license?.Label ?? string.Empty,
            LastValidatedAt = license?.LastValidatedAt,
            LastCheckedAt = license?.LastCheckedAt,
            LastOutcome = license?.LastOutcome,
            GraceEndsAt = GetGraceEndsAt(license),
            ExpiresAt = license?.ExpiresAt,
            IsFixedTerm = license?.ExpiresAt != null || state == LicenseState.Expired,
            IsExpiringSoon = IsExpiringSoon(license, state, now),
            IsBeta = license?.IsBeta ?? false,
            LicenseKeyId = license?.LicenseKeyId,
            Message = GetMessage(license, state)
        };
    }

    /// <summary>The advice line that goes with a state — null when the UI needs no nudge at all.</summary>
    public static string? GetMessage(LicenseEntity? license, LicenseState state) => state switch
    {
        LicenseState.Revoked => LicenseValidationCodes.LVC_008.GetValidationMessage(),
        LicenseState.Disabled => LicenseValidationCodes.LVC_009.GetValidationMessage(),
        LicenseState.Expired => LicenseValidationCodes.LVC_014.GetValidationMessage(),
        LicenseState.GracePeriod => LicenseValidationCodes.LVC_007.GetValidationMessage(
            license?.LastError ?? "no answer"),
        LicenseState.Unlicensed when license?.LastOutcome == LicenseCheckOutcome.NotFound =>
            LicenseValidationCodes.LVC_010.GetValidationMessage(),
        LicenseState.Unlicensed when license?.LastValidatedAt != null =>
            LicenseValidationCodes.LVC_011.GetValidationMessage(
                (int)LicenseConstants.GracePeriod.TotalDays),
        _ => null
    };

    /// <summary>
    /// The error line an activation attempt reports, per outcome — the same way
    /// <see cref="GetMessage"/> words a cached state. <c>result.Detail</c> is passed as the
    /// validation message's template argument; UI decides neither the wording nor where
    /// the detail goes.
    /// </summary>
    public static string GetActivationError(LicenseCheckResultDto result) => result.Outcome switch
    {
        LicenseCheckOutcome.NotFound => LicenseValidationCodes.LVC_003.GetValidationMessage(),
        LicenseCheckOutcome.ActivationLimitReached => LicenseValidationCodes.LVC_004.GetValidationMessage(),
        LicenseCheckOutcome.NotPermitted => LicenseValidationCodes.LVC_005.GetValidationMessage(
            EndSentence(result.Detail ?? "it is revoked or disabled")),
        LicenseCheckOutcome.Rejected => LicenseValidationCodes.LVC_006.GetValidationMessage(
            result.Detail ?? "invalid key"),
        LicenseCheckOutcome.Revoked => LicenseValidationCodes.LVC_008.GetValidationMessage(),
        LicenseCheckOutcome.Disabled => LicenseValidationCodes.LVC_009.GetValidationMessage(),
        LicenseCheckOutcome.Expired => LicenseValidationCodes.LVC_014.GetValidationMessage(),
        _ => LicenseValidationCodes.LVC_007.GetValidationMessage(result.Detail ?? "no answer")
    };

    public static string GetExpiryWarning(string expiresOn) =>
        LicenseValidationCodes.LVC_015.GetValidationMessage(expiresOn);

    // --- callers ------------------------------------------------------------------------

    /// <summary>
    /// How long the background callers should wait before asking again — the app's single
    /// source for license timing, so it never hardcodes a number of its own. When the
    /// server reported a date, this lands just past whichever comes first: expiry itself
    /// (so the key's end is noticed the moment it happens) or the moment the forward-facing
    /// warning can first be due (so the warning's boundary is noticed at its own time,
    /// not at the renewal interval before it).
    /// </summary>
    public static TimeSpan GetNextCheckDelay(LicenseStatusDto status, DateTimeOffset now)
    {
        // The retry interval only applies when the last outcome was unreachable. Every other
        // outcome waits for the normal revalidation interval.
        var delay = status.LastOutcome == LicenseCheckOutcome.Unreachable
            ? LicenseConstants.RetryInterval
            : LicenseConstants.RevalidateInterval;

        if (status.ExpiresAt is not { } expiresAt)
            return delay; // no date reported means the checks above are all there is

        // The warning and hard expiry each have their own moment, and either can cut the
        // delay short — the next check lands whichever comes first.
        foreach (var target in new[] { expiresAt - LicenseConstants.ExpiryWarningLead, expiresAt })
        {
            var untilTarget = target - now;

            // A target already in the past is skipped, and so is one that would not shorten the
            // delay. The margin lands the check just after the boundary rather than on it. For
            // example, with 24h to expiry, a 1h margin and a 72h interval, the delay becomes 25h.
            if (untilTarget > TimeSpan.Zero && untilTarget + LicenseConstants.ExpiryCheckMargin < delay)
                delay = untilTarget + LicenseConstants.ExpiryCheckMargin;
        }

        return delay;
    }

    /// <summary>For the settings page's "why is this the state it is" line.</summary>
    public static string Describe(LicenseState state) => state switch
    {
        LicenseState.Active => "Active",
        LicenseState.GracePeriod => "Active, offline (grace period)",
        LicenseState.Revoked => "Revoked (subscription ended)",
        LicenseState.Disabled => "Disabled",
        LicenseState.Expired => "Expired (fixed-term key ended)",
        _ => "Not licensed"
    };

    // --- helpers ------------------------------------------------------------------------

    /// <summary>The shared non-2xx translation: the status's meaning, the server's own message.</summary>
    private static LicenseCheckResultDto ParseError(LicenseApiResponseDto response, int status)
    {
        var detail = ReadDetail(response.Body);

        return status switch
        {
            // The 404 for a key that doesn't exist is the definitive "we don't know this
            // key" outcome; every other 404 is treated as the server being unreachable.
            404 when ReadString(response.Body, "error") is "ResourceNotFound" =>
                new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.NotFound, Detail = detail },

            400 or 422 =>
                new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Rejected, Detail = detail ?? $"HTTP {status}" },

            _ => new LicenseCheckResultDto { Outcome = LicenseCheckOutcome.Unreachable, Detail = $"HTTP {status}" }
        };
    }

    private static LicenseCheckResultDto Unreachable(LicenseApiResponseDto response) =>
        new()
        {
            Outcome = LicenseCheckOutcome.Unreachable,
            Detail = response.IsTimedOut
                ? $"no answer within {LicenseConstants.HttpTimeout.TotalSeconds:0} seconds"
                : response.Error ?? "no answer"
        };

    private static LicenseCheckResultDto Unreadable() =>
        new() { Outcome = LicenseCheckOutcome.Unreachable, Detail = "the answer couldn't be read" };

    private static string? ReadDetail(string body)
    {
        try
        {
            // Parse failures are caught, but a null body would not be a JsonException.
            using var doc = JsonDocument.Parse(body);

            if (doc.RootElement.ValueKind != JsonValueKind.Object
                || !doc.RootElement.TryGetProperty("detail", out var detail))
            {
                return null;
            }

            if (detail.ValueKind == JsonValueKind.String)
                return detail.GetString();

            // FastAPI's 422s: a list of entries, each with its complaint in "msg" — the
            // complaints are joined into one line.
            if (detail.ValueKind == JsonValueKind.Array)
            {
                var messages = detail.EnumerateArray()
                    .Select(x => x.ValueKind == JsonValueKind.Object
                        && x.TryGetProperty("msg", out var msg)
                        && msg.ValueKind == JsonValueKind.String
                        ? msg.GetString()
                        : null)
                    .Where(x => !string.IsNullOrEmpty(x))
                    .ToList();

                return messages.Count == 0 ? null : string.Join("; ", messages);
            }

            return null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>A string at <paramref name="path"/>, or null when the body isn't JSON or holds no string there.</summary>
    private static string? ReadString(string body, params string[] path)
    {
        try
        {
            using var doc = JsonDocument.Parse(body);

            var element = doc.RootElement;

            foreach (var segment in path)
            {
                if (element.ValueKind != JsonValueKind.Object
                    || !element.TryGetProperty(segment, out element))
                {
                    return null;
                }
            }

            // Numbers and other non-string values read as null, the same as a missing property.
            return element.ValueKind == JsonValueKind.String ? element.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static DateTimeOffset? ReadDate(string body, params string[] path)
    {
        var value = ReadString(body, path);

        return value != null
            && DateTimeOffset.TryParse(value, System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AssumeUniversal, out var parsed)
            ? parsed
            : null;
    }

    /// <summary>True when the server's detail says the key expired.</summary>
    private static bool IsExpiredDetail(string? detail) =>
        detail != null && detail.Contains("expired", StringComparison.OrdinalIgnoreCase);

    private static string EndSentence(string text)
    {
        var trimmed = text.Trim();

        return trimmed.EndsWith('.') ? trimmed : $"{trimmed}.";
    }
}
