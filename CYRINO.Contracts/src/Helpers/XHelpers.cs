/*
 * Static helpers for the X integration. They normalize and validate user input such as handles,
 * cookies and tokens, and compute poll intervals and rate-limit retry times. They also turn
 * fetched tweets into news headlines with cashtag symbols and map between stored settings, DTOs
 * and status text. A tweet goes through ToHeadline, which combines GetSymbols, BuildHeadline,
 * BuildArticle and GetPostUrl, while ClassifyFailure turns an error into an account state, an
 * optional connection state and a retry delay. No state is kept between calls.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.X;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;

namespace CYRINO.Contracts.Helpers;

public static partial class XHelpers {
  public static string NormalizeHandle(string input) {
    var value = input?.Trim() ?? string.Empty;
    var url = ProfileUrlRegex().Match(value);
    return url.Success ? url.Groups[1].Value : value.TrimStart('@').Trim();
  }

  /// <summary>
  /// Uses the same rule as the profile regex: 1 to 15 ASCII letters, digits or underscores; an
  /// empty string fails.
  /// </summary>
  public static bool IsValidHandle(string handle) => handle is { Length: > 0 and <= 15 } && handle.All(x => char.IsAsciiLetterOrDigit(x) || x == '_');

  /// <summary>
  /// Takes either a full cookie header, from which the named value is pulled (e.g. 'auth_token=a;
  /// ct0=b' with name 'ct0' gives 'b'), or a raw value, which is stripped of surrounding quotes,
  /// semicolons and spaces.
  /// </summary>
  public static string NormalizeCookie(string input, string name) {
    var value = input?.Trim() ?? string.Empty;
    return GetCookieValue(value, name) ?? value.Trim('"', '\'', ';', ' ');
  }

  /// <summary>
  /// Splits on ';' and compares the trimmed text before the first '=' with the name, exactly and
  /// case-sensitively; parts with no '=' or an empty name are skipped. The first match wins, and an
  /// empty value returns null instead of trying later parts.
  /// </summary>
  public static string? GetCookieValue(string? header, string name) {
    if (string.IsNullOrEmpty(header))
      return null;
    foreach (var part in header.Split(';')) {
      var item = part.Trim();
      var index = item.IndexOf('=');
      if (index <= 0 || !item[..index].Trim().Equals(name, StringComparison.Ordinal))
        continue;
      var value = item[(index + 1)..].Trim().Trim('"');
      return value.Length > 0 ? value : null;
    }
    return null;
  }

  /// <summary>
  /// Accepts x.com and any subdomain, case-insensitively, even with a leading dot as in cookie
  /// domains; 'notx.com' fails because the suffix check needs '.x.com'.
  /// </summary>
  public static bool IsXCookieDomain(string? domain) {
    var value = domain?.Trim().TrimStart('.') ?? string.Empty;
    return value.Equals("x.com", StringComparison.OrdinalIgnoreCase) || value.EndsWith(".x.com", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// An auth token must be exactly 40 hex digits.
  /// </summary>
  public static bool IsValidAuthToken(string token) => token is { Length: 40 } && token.All(char.IsAsciiHexDigit);
  /// <summary>
  /// A CSRF token must be 1 to 512 ASCII letters or digits; null fails the pattern.
  /// </summary>
  public static bool IsValidCsrfToken(string token) => token is { Length: > 0 and <= 512 } && token.All(char.IsAsciiLetterOrDigit);

  /// <summary>
  /// Scales the rate-limit window by the account count, with zero or negative counts treated as 1,
  /// and divides by 35. For a window W and 7 accounts the interval is W/5, raised to
  /// MinPollInterval if smaller.
  /// </summary>
  public static TimeSpan GetPollInterval(int accountCount) {
    var interval = XConstants.RateLimitWindow * Math.Max(1, accountCount) / 35.0;
    return interval > XConstants.MinPollInterval ? interval : XConstants.MinPollInterval;
  }

  /// <summary>
  /// True for any variable name that contains 'isloggedin' in any letter case, false otherwise.
  /// </summary>
  public static bool GetProvidedVariableValue(string name) => name.Contains("isloggedin", StringComparison.OrdinalIgnoreCase);

  /// <summary>
  /// Uses the reset time in Unix seconds when it is positive, otherwise now plus
  /// DefaultRateLimitWait. A reset already in the past becomes now plus RequestSpacing, and any
  /// wait longer than MaxRateLimitWait is capped to that maximum.
  /// </summary>
  public static DateTimeOffset GetRateLimitRetryAt(long? resetUnixSeconds, DateTimeOffset now) {
    var retryAt = resetUnixSeconds is > 0
      ? DateTimeOffset.FromUnixTimeSeconds(resetUnixSeconds.Value)
      : now + XConstants.DefaultRateLimitWait;

    if (retryAt <= now)
      retryAt = now + XConstants.RequestSpacing;

    return retryAt - now > XConstants.MaxRateLimitWait ? now + XConstants.MaxRateLimitWait : retryAt;
  }

  public static string ToProviderCode(string screenName) => "@" + screenName;

  /// <summary>
  /// Removes one leading '@' added by ToProviderCode; strings without it come back unchanged.
  /// </summary>
  public static string FromProviderCode(string providerCode) =>
    providerCode.StartsWith("@", StringComparison.Ordinal) ? providerCode[@"@".Length..] : providerCode;

  /// <summary>
  /// Ordinal, case-insensitive comparison, so 'Jack' and 'jack' count as the same handle; two nulls
  /// compare equal.
  /// </summary>
  public static bool IsSameHandle(this string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

  public static NewsProviderDto ToProvider(XAccountDto account) => new() {
    SourceId = "x",
    Code = account.ProviderCode,
    Name = string.IsNullOrEmpty(account.Name) ? account.ProviderCode : account.Name + " (" + account.ProviderCode + ")",
    Capabilities = NewsSourceCapabilities.All,
    SelectedByDefault = true,
  };

  /// <summary>
  /// Invariant formatting keeps the URL independent of the current culture.
  /// </summary>
  public static string GetPostUrl(string screenName, string id) =>
    FormattableString.Invariant($"https://x.com/{screenName}/status/{id}");

  /// <summary>
  /// Collects distinct upper-cased cashtags: '$aapl and $AAPL, $BRK.B' gives AAPL and BRK.B. The
  /// lookarounds reject a '$' preceded by a word character or '$', so 'US$5' and '$$X' do not
  /// match, and a tag must start with a letter.
  /// </summary>
  public static IReadOnlyList<string> ExtractCashtags(string? text) => string.IsNullOrEmpty(text)
    ? []
    : [.. CashtagRegex().Matches(text).Select(x => x.Groups[1].Value.ToUpperInvariant()).Distinct()];

  /// <summary>
  /// Checks the tweet, its retweeted post and its quoted post in that order, using each post's
  /// parsed Cashtags or, if there are none, tags extracted from its text. A tag is added in upper
  /// case only if no earlier entry matches it under NewsFeedHelpers.IsSameSymbol.
  /// </summary>
  public static IReadOnlyList<string> GetSymbols(XTweetDto tweet) {
    var result = new List<string>();
    foreach (var post in new[] { tweet, tweet.Retweeted, tweet.Quoted })
      if (post is not null) {
        var tags = post.Cashtags.Count > 0 ? post.Cashtags : ExtractCashtags(post.Text);
        foreach (var tag in tags)
          if (!result.Any(x => NewsFeedHelpers.IsSameSymbol(x, tag)))
            result.Add(tag.ToUpperInvariant());
      }
    return result;
  }

  public static bool IsAbout(NewsHeadlineDto headline, string symbol) =>
    headline.Symbols.Any(x => NewsFeedHelpers.IsSameSymbol(x, symbol));

  public static string BuildHeadline(XTweetDto tweet) {
    var value = tweet.Retweeted is { } repost
      ? "RT @" + repost.AuthorScreenName + ": " + repost.Text
      : tweet.Text;
    if (tweet.Retweeted is null && value.Length == 0 && tweet.Quoted is { } quote)
      value = "Quoting @" + quote.AuthorScreenName + ": " + quote.Text;
    var text = WhitespaceRegex().Replace(value, " ").Trim();
    return text.Length > 280
      ? text[..279].TrimEnd() + "…"
      : text;
  }

  /// <summary>
  /// Starts with an author line that also names the reposted author if there is one, then adds the
  /// text of the primary post (the repost, if any). Only the primary post's quote is appended, with
  /// its author, text and URL.
  /// </summary>
  public static string BuildArticle(XTweetDto tweet) {
    var result = new StringBuilder();
    var author = FormatAuthor(tweet.AuthorName, tweet.AuthorScreenName);
    var primary = tweet;
    if (tweet.Retweeted is { } repost) {
      result.Append(author).Append(" reposted ").Append(FormatAuthor(repost.AuthorName, repost.AuthorScreenName)).Append(':');
      primary = repost;
    } else
      result.Append(author).Append(':');
    result.Append("\n\n").Append(primary.Text.Trim());
    if (primary.Quoted is { } quote)
      result.Append("\n\nQuoting ").Append(FormatAuthor(quote.AuthorName, quote.AuthorScreenName))
        .Append(":\n\n")
        .Append(quote.Text.Trim())
        .Append("\n\n")
        .Append(GetPostUrl(quote.AuthorScreenName, quote.Id));
    return result.ToString();
  }

  /// <summary>
  /// Symbol is the first of Symbols, or empty if there are none. The URL points at the retweeted
  /// post when present and uses the provider's screen name if the author's is empty; ArticleId and
  /// Time stay those of the outer tweet.
  /// </summary>
  public static NewsHeadlineDto ToHeadline(this XTweetDto tweet, string providerScreenName) {
    var symbols = GetSymbols(tweet);
    var target = tweet.Retweeted ?? tweet;
    return new NewsHeadlineDto {
      SourceId = "x",
      ProviderCode = ToProviderCode(providerScreenName),
      ArticleId = tweet.Id,
      Time = tweet.CreatedAt,
      Headline = BuildHeadline(tweet),
      Symbol = symbols.Count > 0 ? symbols[0] : string.Empty,
      Symbols = symbols,
      Summary = BuildArticle(tweet),
      Url = GetPostUrl(target.AuthorScreenName.Length > 0 ? target.AuthorScreenName : providerScreenName, target.Id),
    };
  }

  /// <summary>
  /// Tries the 'ddd MMM dd HH:mm:ss zzz yyyy' layout first ('Wed Oct 10 20:19:24 +0000 2018'), then
  /// a plain digit string as Unix milliseconds, then a general invariant parse. Results are in UTC,
  /// and blank or unparseable text gives null.
  /// </summary>
  public static DateTimeOffset? ParseTime(string? text) {
    if (string.IsNullOrWhiteSpace(text))
      return null;
    if (DateTimeOffset.TryParseExact(text, "ddd MMM dd HH:mm:ss zzz yyyy", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out var parsed))
      return parsed.ToUniversalTime();
    if (long.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var milliseconds))
      return DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);
    return DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out parsed)
      ? parsed.ToUniversalTime()
      : null;
  }

  /// <summary>
  /// A rate-limited status without RetryAt falls through to the last arm, which shows Message or
  /// the state name.
  /// </summary>
  public static string DescribeStatus(XStatusDto status, Func<DateTimeOffset, string> formatTime) => status.State switch {
    XConnectionState.NotConnected => XValidationCodes.XVC_101.GetValidationMessage(),
    XConnectionState.Connected => status.ScreenName is { Length: > 0 } name ? "Connected as @" + name + "." : "Connected.",
    XConnectionState.RateLimited when status.RetryAt is { } retryAt => XValidationCodes.XVC_104.GetValidationMessage(formatTime(retryAt)),
    _ => status.Message ?? status.State.ToString(),
  };

  /// <summary>
  /// Returns null for the states with underlying value 0 or 1, so GetProblems reports nothing for
  /// them; the uint cast also makes any negative value count as a problem.
  /// </summary>
  public static string? DescribeAccount(XAccountDto account, Func<DateTimeOffset, string> formatTime) => account.State switch {
    XAccountState.RateLimited when account.RetryAt is { } retryAt => XValidationCodes.XVC_104.GetValidationMessage(formatTime(retryAt)),
    _ when (uint)account.State > 1 => account.Message ?? account.State.ToString(),
    _ => null,
  };

  /// <summary>
  /// If the connection is not Connected, only that single status line is returned and accounts are
  /// not checked; otherwise each account with a problem becomes 'code: problem'.
  /// </summary>
  public static IReadOnlyList<string> GetProblems(XStatusDto status, IReadOnlyList<XAccountDto> accounts, Func<DateTimeOffset, string> formatTime) {
    if (status.State != XConnectionState.Connected)
      return ["X: " + DescribeStatus(status, formatTime)];
    List<string> result = [];
    result.AddRange(accounts
      .Select(x => (x, Problem: DescribeAccount(x, formatTime)))
      .Where(x => x.Problem is not null)
      .Select(x => x.x.ProviderCode + ": " + x.Problem));
    return result;
  }

  public static XAccountDto ToAccount(XAccountEntity entity) => new() {
    ScreenName = entity.ScreenName,
    UserId = entity.UserId,
    Name = entity.Name,
    AvatarUrl = entity.AvatarUrl,
  };

  public static XAccountDto ToAccount(this XUserDto user) => new() {
    ScreenName = user.ScreenName,
    UserId = user.Id,
    Name = user.Name,
    AvatarUrl = user.AvatarUrl,
  };

  /// <summary>
  /// A null session clears both tokens and the screen name but still stores the accounts.
  /// </summary>
  public static XSettingsEntity ToEntity(XSessionDto? session, string screenName, IEnumerable<XAccountDto> accounts) => new() {
    AuthToken = session?.AuthToken ?? string.Empty,
    Ct0 = session?.Ct0 ?? string.Empty,
    ScreenName = session is null ? null : screenName,
    Accounts = [.. accounts.Select(x => new XAccountEntity {
      ScreenName = x.ScreenName,
      UserId = x.UserId,
      Name = x.Name,
      AvatarUrl = x.AvatarUrl,
    })],
  };

  /// <summary>
  /// An empty AuthToken means no session, whatever Ct0 holds, so an entity built by ToEntity from a
  /// null session maps back to null.
  /// </summary>
  public static XSessionDto? ToSession(this XSettingsEntity entity) => entity.AuthToken.Length == 0
    ? null
    : new XSessionDto {
      AuthToken = entity.AuthToken,
      Ct0 = entity.Ct0,
    };

  /// <summary>
  /// Session, lock and API-change errors use SessionErrorRetry, network errors ErrorRetry, and
  /// missing or protected accounts UnavailableAccountRetry with no connection state. A rate limit
  /// waits until retryAt if that is in the future, else DefaultRateLimitWait; a retryAt 90 seconds
  /// after now gives a 90-second retry.
  /// </summary>
  public static (XAccountState State, XConnectionState? Connection, TimeSpan Retry) ClassifyFailure(
    XErrorKind kind,
    DateTimeOffset? retryAt,
    DateTimeOffset now
  ) => kind switch {
    XErrorKind.SessionExpired => (XAccountState.Error, XConnectionState.SessionExpired, XConstants.SessionErrorRetry),
    XErrorKind.Locked => (XAccountState.Error, XConnectionState.Locked, XConstants.SessionErrorRetry),
    XErrorKind.RateLimited => (XAccountState.RateLimited, XConnectionState.RateLimited, retryAt is { } value && value > now ? value - now : XConstants.DefaultRateLimitWait),
    XErrorKind.NotFound => (XAccountState.NotFound, null, XConstants.UnavailableAccountRetry),
    XErrorKind.Protected => (XAccountState.Protected, null, XConstants.UnavailableAccountRetry),
    XErrorKind.ApiChanged => (XAccountState.Error, XConnectionState.ApiChanged, XConstants.SessionErrorRetry),
    XErrorKind.Network => (XAccountState.Error, XConnectionState.Unreachable, XConstants.ErrorRetry),
    _ => (XAccountState.Error, null, XConstants.ErrorRetry),
  };

  private static string FormatAuthor(string? name, string screenName) =>
    string.IsNullOrEmpty(name) ? "@" + screenName : name + " (@" + screenName + ")";

  [GeneratedRegex(@"^(?:https?://)?(?:www\.|mobile\.)?(?:x|twitter)\.com/@?([A-Za-z0-9_]{1,15})(?:[/?#].*)?$", RegexOptions.IgnoreCase)]
  private static partial Regex ProfileUrlRegex();

  [GeneratedRegex(@"(?<![\w$])\$([A-Za-z]{1,6}(?:[._][A-Za-z]{1,2})?)(?![\w])")]
  private static partial Regex CashtagRegex();

  [GeneratedRegex(@"\s+")]
  private static partial Regex WhitespaceRegex();
}
