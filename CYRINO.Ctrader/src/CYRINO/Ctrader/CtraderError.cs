using System.Collections.Frozen;

using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;

namespace CYRINO.Ctrader;

/// <summary>cTrader's error codes, as carried in ERROR_RES / OA_ERROR_RES and order-error events.</summary>
public static class CtraderErrors
{
    // Too many requests in the current window.
    public const string RequestFrequencyExceeded = "REQUEST_FREQUENCY_EXCEEDED";

    // Sent when a request isn't permitted. It doesn't name the payload the broker refused.
    public const string BlockedPayloadType = "BLOCKED_PAYLOAD_TYPE";

    // Too many connections open at once.
    public const string ConnectionsLimitExceeded = "CONNECTIONS_LIMIT_EXCEEDED";

    // The account was signed in without trading access.
    public const string TradingNotAllowed = "TRADING_NOT_ALLOWED";

    // Operations against this account are blocked.
    public const string ChannelIsBlocked = "CHANNEL_IS_BLOCKED";

    // A second subscribe on a quote already open.
    public const string AlreadySubscribed = "ALREADY_SUBSCRIBED";

    // An unsubscribe of a quote that isn't open.
    public const string NotSubscribedToSpots = "NOT_SUBSCRIBED_TO_SPOTS";

    // Refused credentials: the access token is invalid or has expired.
    public const string AccessTokenInvalid = "CH_ACCESS_TOKEN_INVALID";
    /// <summary>
    /// An expired token is reported under its own code; it counts as Auth and as a refused token
    /// alike.
    /// </summary>
    public const string AuthTokenExpired = "OA_AUTH_TOKEN_EXPIRED";

    // The application itself couldn't be authenticated.
    public const string ClientAuthFailure = "CH_CLIENT_AUTH_FAILURE";

    // A scheduled shutdown or restart of the server.
    public const string ServerUnderMaintenance = "SERVER_IS_UNDER_MAINTENANCE";

    // The request's bounds fall outside what cTrader will answer.
    public const string IncorrectBoundaries = "INCORRECT_BOUNDARIES";

    // The account already has a session.
    public const string AlreadyLoggedIn = "ALREADY_LOGGED_IN";

    /// <summary>
    /// Ordinal keys: codes match exactly as cTrader sends them, so a change of case falls through
    /// to Unknown.
    /// </summary>
    private static readonly FrozenDictionary<string, BrokerErrorKind> Kinds = new Dictionary<string, BrokerErrorKind>
    {
        // Throttling: back off before retrying.
        [RequestFrequencyExceeded] = BrokerErrorKind.RateLimited,
        [ConnectionsLimitExceeded] = BrokerErrorKind.RateLimited,
        ["TOO_MANY_POSITIONS"] = BrokerErrorKind.RateLimited,

        // Credentials/account: not fixed by retrying, and no symbol is involved.
        [BlockedPayloadType] = BrokerErrorKind.Auth,
        [TradingNotAllowed] = BrokerErrorKind.Auth,
        [ChannelIsBlocked] = BrokerErrorKind.Auth,
        ["TRADING_DISABLED"] = BrokerErrorKind.Auth,
        ["SHORT_SELLING_NOT_ALLOWED"] = BrokerErrorKind.Auth,
        ["ACCOUNT_NOT_AUTHORIZED"] = BrokerErrorKind.Auth,
        ["RET_ACCOUNT_DISABLED"] = BrokerErrorKind.Auth,
        ["RET_NO_SUCH_LOGIN"] = BrokerErrorKind.Auth,
        [AuthTokenExpired] = BrokerErrorKind.Auth,
        [AccessTokenInvalid] = BrokerErrorKind.Auth,
        [ClientAuthFailure] = BrokerErrorKind.Auth,
        ["CH_CLIENT_NOT_AUTHENTICATED"] = BrokerErrorKind.Auth,
        ["CH_OA_CLIENT_NOT_FOUND"] = BrokerErrorKind.Auth,
        ["CH_CTID_TRADER_ACCOUNT_NOT_FOUND"] = BrokerErrorKind.Auth,

        // Data gaps: refresh and retry may succeed once the underlying data exists.
        [NotSubscribedToSpots] = BrokerErrorKind.NotSubscribed,
        ["NOT_SUBSCRIBED_TO_PNL"] = BrokerErrorKind.NotSubscribed,

        // The symbol isn't known to the broker.
        ["SYMBOL_NOT_FOUND"] = BrokerErrorKind.UnknownInstrument,
        ["UNKNOWN_SYMBOL"] = BrokerErrorKind.UnknownInstrument,

        // Trading errors: the order or quote operation was refused.
        ["NO_QUOTES"] = BrokerErrorKind.Rejected,
        ["NOT_ENOUGH_MONEY"] = BrokerErrorKind.Rejected,
        ["MAX_EXPOSURE_REACHED"] = BrokerErrorKind.Rejected,
        ["POSITION_NOT_FOUND"] = BrokerErrorKind.Rejected,
        ["ORDER_NOT_FOUND"] = BrokerErrorKind.Rejected,
        ["POSITION_NOT_OPEN"] = BrokerErrorKind.Rejected,
        ["POSITION_LOCKED"] = BrokerErrorKind.Rejected,
        ["TRADING_BAD_VOLUME"] = BrokerErrorKind.Rejected,
        ["TRADING_BAD_STOPS"] = BrokerErrorKind.Rejected,
        ["TRADING_BAD_PRICES"] = BrokerErrorKind.Rejected,
        ["TRADING_BAD_STAKE"] = BrokerErrorKind.Rejected,
        ["PROTECTION_IS_TOO_CLOSE_TO_MARKET"] = BrokerErrorKind.Rejected,
        ["TRADING_BAD_EXPIRATION_DATE"] = BrokerErrorKind.Rejected,
        ["PENDING_EXECUTION"] = BrokerErrorKind.Rejected,
        ["UNABLE_TO_CANCEL_ORDER"] = BrokerErrorKind.Rejected,
        ["UNABLE_TO_AMEND_ORDER"] = BrokerErrorKind.Rejected,
        ["WORSE_GSL_NOT_ALLOWED"] = BrokerErrorKind.Rejected,
        ["SYMBOL_HAS_HOLIDAY"] = BrokerErrorKind.Rejected,
        ["MARKET_CLOSED"] = BrokerErrorKind.Rejected,
        ["CONCURRENT_MODIFICATION"] = BrokerErrorKind.Rejected,
    }.ToFrozenDictionary(StringComparer.Ordinal);

    /// <summary>What to do about the code. Unknown → <see cref="BrokerErrorKind.Unknown"/>.</summary>
    public static BrokerErrorKind GetKind(string code) => code is not null && Kinds.TryGetValue(code, out var kind)
        ? kind
        : BrokerErrorKind.Unknown;

    /// <summary>Whether the code says the access token itself is refused.</summary>
    public static bool IsTokenRefused(string code) => code is AccessTokenInvalid or AuthTokenExpired;

    /// <summary>A readable, name-and-code message for the commands channel.</summary>
    public static string GetMessage(string code, string? description, string? payloadType = null, TimeSpan? retryAfter = default)
    {
        // This code carries no usable description of what was refused, so the message names the
        // payload itself when the connection filled it in.
        if (code == BlockedPayloadType)
        {
            // Null means the refused request is unknown.
            var what = payloadType ?? "this request";
            // Rounded up so a wait never reads shorter than it is; 2.1 s prints as "3 s".
            var wait = retryAfter is { } after ? $" for the next {Math.Ceiling(after.TotalSeconds):0} s" : string.Empty;
            return $"cTrader doesn't allow {what} for this app or account{wait} ({code})";
        }

        // The broker's own description wins over the stock texts below, with the code kept for
        // lookup.
        if (!string.IsNullOrWhiteSpace(description))
        {
            // Blank or whitespace descriptions fall through to the stock texts.
            return $"cTrader: {description} ({code})";
        }

        // Codes without a stock text still get a message that names the code.
        return code switch
        {
            RequestFrequencyExceeded => $"cTrader: too many requests, try again shortly ({code})",
            TradingNotAllowed => $"cTrader: this account is read-only; sign in again with trading allowed ({code})",
            ChannelIsBlocked => $"cTrader: operations are blocked for this account ({code})",
            ServerUnderMaintenance => $"cTrader: the server is under maintenance ({code})",
            _ => $"cTrader refused the request ({code})",
        };
    }
}

/// <summary>
/// The request's error, with cTrader's code kept so callers can tell "the data isn't there yet" apart from
/// "this connection is broken" — the message text is for people, the code is for control flow.
/// </summary>
public class CtraderRequestException(
    string code,
    string? description,
    BrokerErrorKind? kind = null,
    TimeSpan? retryAfter = null,
    Exception? inner = null,
    string? payloadType = null)
    : BrokerRequestException(kind ?? CtraderErrors.GetKind(code),
        CtraderErrors.GetMessage(code, description, payloadType, retryAfter), code, inner)
{
    /// <summary>cTrader's code — "REQUEST_FREQUENCY_EXCEEDED", "NOT_SUBSCRIBED_TO_SPOTS", and the like.</summary>
    public string Code { get; } = code;

    /// <summary>Set with rate-limit errors: how long before another request can succeed.</summary>
    public TimeSpan? RetryAfter { get; } = retryAfter;

    /// <summary>
    /// The request the broker refused, filled in by the connection for BLOCKED_PAYLOAD_TYPE errors, where
    /// cTrader doesn't name it.
    /// </summary>
    public string? PayloadType { get; } = payloadType;
}
