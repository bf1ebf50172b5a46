using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// Redacts sensitive values (account numbers, API keys, tokens) from log text before it is stored,
/// so that exported logs and telemetry do not leak credentials.
/// </summary>
public static partial class LogRedactionHelpers
{
    private static readonly HashSet<string> AmountSources =
    [
        "Orders",
        "Account",
        "Alerts",
    ];

    /// <summary>
    /// Masks an account id but keeps enough of it to tell accounts apart, the way brokers do.
    /// </summary>
    public static string MaskAccount(string account)
    {
        if (string.IsNullOrEmpty(account))
        {
            // Null comes back as an empty string; an empty string comes back unchanged.
            return account ?? string.Empty;
        }

        string trimmed = account.Trim();

        // Six or more characters keep the first three and last two, so U1234567 becomes U12***67;
        // shorter ids become *** since keeping five would reveal most of them.
        return trimmed.Length > 5
            ? $"{trimmed[..3]}***{trimmed[^2..]}"
            : "***";
    }

    public static string MaskAccountList(string accounts) => string.IsNullOrWhiteSpace(accounts)
        ? string.Empty
        : string.Join(",", accounts.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(MaskAccount));

    /// <summary>
    /// Masks account ids in free text. Codes IBKR itself already redacts end in x (U12345x) and pass through.
    /// </summary>
    public static string MaskAccounts(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // Prefixed ids are masked first; the field-name pass then handles bare numeric ids,
        // keeping the field name in group 1.
        string masked = AccountRegex().Replace(text, match => MaskAccount(match.Value));

        // Field names cTrader uses for its account ids, which carry no U/D/F/I prefix.
        return NumericAccountRegex().Replace(masked, match => match.Groups[1].Value + MaskAccount(match.Groups[2].Value));
    }

    /// <summary>
    /// Masks every standalone number, decimals and grouping commas included. For a source whose lines are all money.
    /// </summary>
    public static string MaskAmounts(string text) => string.IsNullOrEmpty(text)
        ? text
        : AmountRegex().Replace(text, "***");

    public static string MaskPrice(decimal? price) => MaskAmounts(price?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty);

    public static string MaskQuantity(decimal? quantity) => MaskPrice(quantity);

    /// <summary>
    /// Unknown contexts pass through unchanged: issue users read numbers, prices and sizes better than <c>***</c>.
    /// </summary>
    /// <param name="source">A telemetry source name.</param>
    public static bool IsAmountSource(string source) => source != null && AmountSources.Contains(source);

    /// <summary>
    /// Keeps the URL but masks credential values in its query string (CBOE's <c>?t=</c>).
    /// </summary>
    public static string RedactUrl(string url) => string.IsNullOrEmpty(url)
        ? string.Empty
        : SecretQueryRegex().Replace(url, match => match.Groups[1].Value + "***");

    public static string Redact(this string text, string homeDirectory = null)
    {
        if (string.IsNullOrEmpty(text))
        {
            return text;
        }

        // Accounts are masked before the secret patterns, and the home directory is replaced last,
        // so path text does not shield a secret from matching.
        string redacted = MaskAccounts(text);

        redacted = SecretQueryRegex().Replace(redacted, match => match.Groups[1].Value + "***");
        redacted = TokenRegex().Replace(redacted, "***");
        redacted = SessionCookieRegex().Replace(redacted, match => match.Groups[1].Value + "***");
        redacted = JsonSecretRegex().Replace(redacted, match => match.Groups[1].Value + "***");
        redacted = LicenseKeyRegex().Replace(redacted, match => (match.Groups[1].Success ? match.Groups[1] : match.Groups[2]).Value + "***");

        // A home directory of one character, such as /, is skipped; replacing it would turn every
        // slash into ~.
        if (!string.IsNullOrEmpty(homeDirectory) && homeDirectory.Length > 1)
        {
            // Paths compare without case on Windows only, matching how its file system treats
            // them.
            redacted = redacted.Replace(homeDirectory, "~",
                OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        return redacted;
    }

    // Numbers after "order ", '#', '[', a digit or a separator are left alone.
    // The letter guard leaves numbers inside words such as HS256 or x86 alone.
    [GeneratedRegex(@"(?<!(?:\border\s|#|\[|\d|[.,]))(?<![A-Za-z])[-+]?\d(?:[\d,]*\d)?(?:\.\d+)?(?!\w)", RegexOptions.IgnoreCase)]
    private static partial Regex AmountRegex();

    /// <summary>
    /// The closing \b means an id already ending in x, as in U12345x, does not match.
    /// </summary>
    [GeneratedRegex(@"\bD?[UFI]\d{5,9}\b")]
    private static partial Regex AccountRegex();

    [GeneratedRegex(@"(\b(?:ctidTraderAccountId|traderLogin|[Aa]ccount(?:Id|s)?|[Ll]ogin)\b[""']?\s*[:=]?\s*[""']?)(\d{5,12})\b")]
    private static partial Regex NumericAccountRegex();

    [GeneratedRegex(@"([?&](?:t|token|key|apikey|api_key|access_token|refresh_token|password|secret|client_secret|code)=)[^&\s""'#]+", RegexOptions.IgnoreCase)]
    private static partial Regex SecretQueryRegex();

    [GeneratedRegex(@"\b((?:auth_token|ct0|x-csrf-token)[""']?\s*[=:]\s*[""']?)[A-Za-z0-9%]{8,}", RegexOptions.IgnoreCase)]
    private static partial Regex SessionCookieRegex();

    [GeneratedRegex(@"(""(?:accessToken|refreshToken|access_token|refresh_token|clientSecret|client_secret)""\s*:\s*"")[^""]+(?="")", RegexOptions.IgnoreCase)]
    private static partial Regex JsonSecretRegex();

    // LW-/LT- keys and the string behind a JSON "key" field, which is a license key wherever one is sent.
    [GeneratedRegex(@"\b((?:LW|LT)[_-])[A-Za-z0-9-]{8,}|(""key""\s*:\s*"")[^""]{8,}(?="")")]
    private static partial Regex LicenseKeyRegex();

    /// <summary>
    /// Bearer tokens are matched by look-behind so the word Bearer stays and only the token becomes
    /// ***.
    /// </summary>
    [GeneratedRegex(@"\b(?:gh[pousr]_[A-Za-z0-9]{20,}|github_pat_[A-Za-z0-9_]{20,})|(?<=Bearer\s)[A-Za-z0-9._~+/=-]{8,}")]
    private static partial Regex TokenRegex();
}
