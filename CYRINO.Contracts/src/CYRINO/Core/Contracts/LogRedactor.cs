using System.Text.RegularExpressions;

namespace CYRINO.Core.Contracts;

/// <summary>
/// Centralized log scrubber that redacts credentials and secrets before
/// they reach log sinks.
///
/// Patterns covered:
///   1. Bearer tokens following "Bearer " and GitHub personal access tokens
///      (ghp_/gho_/ghu_/ghs_/ghr_ and github_pat_).
///   2. JSON-shaped credentials: "accessToken": "...", "refreshToken": "...",
///      "access_token": "...", "refresh_token": "...", "clientSecret": "...",
///      "client_secret": "...".
///   3. API keys prefixed with LW_/LW-/LT_/LT- and JSON "key" values of
///      8 or more characters.
///
/// The redactor is intentionally regex-based and stateless.
/// </summary>
public static partial class LogRedactor
{
    /// <summary>
    /// Sentinel value substituted for redacted secrets. Wrapped in angle
    /// brackets so it is unambiguous in any rendering and unlikely to
    /// collide with real log content.
    /// </summary>
    public const string RedactedPlaceholder = "<redacted>";

    /// <summary>
    /// Returns the input string with all recognized credentials replaced by
    /// <see cref="RedactedPlaceholder"/>. Returns the input unchanged when it
    /// is null, empty, or whitespace (avoids unnecessary regex work on the hot
    /// log path).
    /// </summary>
    public static string? Redact(string? input)
    {
        // IsNullOrWhiteSpace alone covers null and empty too; any such input comes back as the
        // same reference with no regex run.
        if (string.IsNullOrEmpty(input) || string.IsNullOrWhiteSpace(input))
            return input;

        // Each pass works on the previous pass's output, so a placeholder written earlier cannot
        // be matched again: it contains no token characters of eight or more.
        var result = input;

        // ── 1. Bearer tokens and GitHub tokens ───────────────────────
        // Matches the token after "Bearer " (8+ token chars) and
        // GitHub personal access tokens.
        result = BearerTokenPattern().Replace(result, RedactedPlaceholder);

        // ── 2. JSON-shaped credentials ──────────────────────────────
        // Matches: "accessToken": "...", "refreshToken": "...",
        //          "access_token": "...", "refresh_token": "...",
        //          "clientSecret": "...", "client_secret": "..."
        // Case-insensitive key matching with optional whitespace around
        // the colon to tolerate pretty-printed JSON.
        result = KeyedJsonSecretPattern().Replace(result, $"$1{RedactedPlaceholder}");

        // ── 3. Prefixed API keys and JSON "key" values ───────────────
        // Matches: LT_<8+ chars>, LW-<8+ chars>, "key": "<8+ chars>"
        result = SensitiveHeaderValuePattern().Replace(result, $"$1$2{RedactedPlaceholder}");

        // Unmatched text comes back unchanged; only the matched secret span is replaced.
        return result;
    }

    // ── Compiled regex factories ─────────────────────────────────────

    [GeneratedRegex(
        @"\b(?:gh[pousr]_[A-Za-z0-9]{20,}|github_pat_[A-Za-z0-9_]{20,})|(?<=Bearer\s)[A-Za-z0-9._~+/=-]{8,}")]
    private static partial Regex BearerTokenPattern();

    /// <summary>
    /// Group 1 keeps the key, colon and opening quote, and the lookahead leaves the closing quote,
    /// so "accessToken": "abc" becomes "accessToken": "&lt;redacted&gt;". An empty value needs at
    /// least one character and is left alone.
    /// </summary>
    [GeneratedRegex(
        @"(""(?:accessToken|refreshToken|access_token|refresh_token|clientSecret|client_secret)""\s*:\s*"")[^""]+(?="")",
        RegexOptions.IgnoreCase)]
    private static partial Regex KeyedJsonSecretPattern();

    /// <summary>
    /// Only one branch matches at a time, so the replacement's $1 or $2 refers to a group that did
    /// not take part and adds nothing; "LT_abcdefgh" becomes "LT_&lt;redacted&gt;". Key matching
    /// here is case-sensitive.
    /// </summary>
    [GeneratedRegex(
        @"\b((?:LW|LT)[_-])[A-Za-z0-9-]{8,}|(""key""\s*:\s*"")[^""]{8,}(?="")")]
    private static partial Regex SensitiveHeaderValuePattern();
}
