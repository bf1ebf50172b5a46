/*
 * Runs the cTrader OAuth flow in two steps. ReceiveCodeAsync listens on a localhost port until a
 * browser redirect brings a one-time code. ExchangeCodeAsync trades that code for tokens, and
 * RefreshAsync trades a refresh token for new ones. Both build a token URL with GetTokenUri, send
 * it as a GET through the injected HttpClient, and hand the body to ParseToken, which returns a
 * CtraderTokenDto or throws BrokerRequestException. ParseRedirect, GetTokenUri and ParseToken are
 * static and share no state, so they can be called without an instance.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Ctrader;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IApiClients;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace CYRINO.Ctrader.Auth;

/// <summary>
/// Both OAuth calls of the cTrader Open API: listening for the one-time code on the application's loopback redirect,
/// and exchanging code / refresh token at <c>/apps/token</c>.
/// The token endpoint answers with JSON — including errors, which it reports with HTTP 200 and an <c>errorCode</c> —
/// and it is that envelope, not the status code, that decides failure.
/// </summary>
public sealed class CtraderAuthClient(HttpClient http, ILogger<CtraderAuthClient> logger) : ICtraderAuthClient
{
    /// <summary>The pooled client the broker adapter registers, with the request logger behind it.</summary>
    /// <param name="handler">Injectable for the tests; production passes nothing.</param>
    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, Microsoft.Extensions.Logging.ILogger? logger = null)
    {
        // The logging wrapper sits outside whatever handler is passed, so tests that inject a fake
        // handler still go through the request logger; with no handler a new SocketsHttpHandler
        // does the sending.
        var client = new HttpClient(LoggingHttpHandler.Wrap(handler ?? new SocketsHttpHandler(), logger))
        {
            Timeout = CtraderConstants.HttpTimeout,
        };
        var version = typeof(CtraderAuthClient).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        client.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue("LimitlessWorkstation", version));
        return client;
    }

    /// <summary>
    /// Returns the first code that arrives; a request without one, such as an error redirect or a
    /// stray browser request, gets a 400 page and a warning, and the loop waits for the next
    /// request.
    /// </summary>
    public async Task<string> ReceiveCodeAsync(int port, Func<Task> onListening, CancellationToken cancellationToken = default)
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://localhost:{port}/");

        // Cancelling stops the listener, which makes the pending GetContextAsync throw and ends
        // the loop; this registration is disposed before the listener, so the callback cannot run
        // against a disposed listener.
        using var _ = cancellationToken.Register(() => listener.Stop());
        listener.Start();             // already bound by now — the caller opens the browser inside onListening
        await onListening();

        while (!cancellationToken.IsCancellationRequested)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (HttpListenerException) { break; }              // stopped, i.e. the cap elapsed or we were cancelled
            catch (ObjectDisposedException) { break; }

            var (code, error) = ParseRedirect(context.Request.Url?.Query);
            // The browser gets its page before the method returns, so the tab shows a result even
            // when the code is handed on at once.
            await RespondAsync(context.Response, code is null ? HttpStatusCode.BadRequest : HttpStatusCode.OK,
                code is null ? $"Authorization failed: {error}. You can close this window." : "You can close this window.");

            if (code is not null)
                return code;
            logger.LogWarning("OAuth redirect carried an error instead of a code: {Error}", error);
        }

        // A cancelled token surfaces here as OperationCanceledException; the TimeoutException
        // below is reached only when the listener stopped while the token was not cancelled.
        cancellationToken.ThrowIfCancellationRequested();
        throw new TimeoutException($"No authorization arrived on port {port} within the allotted time.");
    }

    /// <summary>The <c>code</c> or the <c>error</c> of a redirect's query string.</summary>
    public static (string? Code, string? Error) ParseRedirect(string? query)
    {
        string? code = null, error = null, description = null;

        foreach (var pair in (query ?? string.Empty).TrimStart('?').Split('&'))
        {
            var split = pair.IndexOf('=');
            // Pairs without '=' or with an empty key, such as "state" or "=x", are skipped.
            if (split <= 0) continue;

            var key = Uri.UnescapeDataString(pair[..split]);
            // Plus signs become spaces before unescaping, so "User+denied" reads "User denied"
            // while an encoded %2B stays a literal plus.
            var value = Uri.UnescapeDataString(pair[(split + 1)..].Replace('+', ' '));
            switch (key)
            {
                case "code":              code = value; break;
                case "error":             error = value; break;
                case "error_description": description = value; break;
            }
        }

        // A blank code counts as none, and error_description wins over error; e.g.
        // "?error=access_denied" gives (null, "access_denied") and an empty query gives (null, "no
        // code in the redirect").
        return string.IsNullOrWhiteSpace(code)
            ? (null, description ?? error ?? "no code in the redirect")
            : (code, null);
    }

    private static async Task RespondAsync(HttpListenerResponse response, HttpStatusCode status, string text)
    {
        // The text can echo an error taken from the query string, so it is HTML-encoded before
        // going into the page.
        var html = "<!doctype html><html><head><meta charset=\"utf-8\"><title>Limitless Workstation</title></head>" +
                   $"<body style=\"font-family:sans-serif\"><p>{WebUtility.HtmlEncode(text)}</p></body></html>";
        var bytes = Encoding.UTF8.GetBytes(html);
        response.StatusCode = (int)status;
        response.ContentType = "text/html; charset=utf-8";
        // HttpListener needs the length set before the body is written; Close then ends the
        // response and frees the connection.
        response.ContentLength64 = bytes.Length;
        await response.OutputStream.WriteAsync(bytes);
        response.Close();
    }

    public Task<CtraderTokenDto> ExchangeCodeAsync(CtraderAppDto app, string code, CancellationToken cancellationToken = default) =>
        GetTokenAsync(GetTokenUri(app, ("grant_type", "authorization_code"), ("code", code), ("redirect_uri", app.RedirectUri)), cancellationToken);

    public Task<CtraderTokenDto?> RefreshAsync(CtraderAppDto app, string refreshToken, CancellationToken cancellationToken = default) =>
        GetTokenAsync(GetTokenUri(app, ("grant_type", "refresh_token"), ("refresh_token", refreshToken)), cancellationToken);

    /// <summary>
    /// client_id and client_secret always follow the given pairs; values are escaped but keys are
    /// not, e.g. ("grant_type","refresh_token"),("refresh_token","a b") yields
    /// ?grant_type=refresh_token&amp;refresh_token=a%20b&amp;client_id=…&amp;client_secret=….
    /// </summary>
    public static Uri GetTokenUri(CtraderAppDto app, params (string, string)[] values) =>
        new($"https://openapi.ctrader.com/apps/token?{string.Join('&', values.Append(("client_id", app.ClientId)).Append(("client_secret", app.ClientSecret))
            .Select(x => $"{x.Item1}={Uri.EscapeDataString(x.Item2)}"))}");

    private async Task<CtraderTokenDto> GetTokenAsync(Uri uri, CancellationToken cancellationToken)
    {
        using var response = await http.GetAsync(uri, cancellationToken);
        // The status code is used only in messages; a 200 carrying errorCode still fails inside
        // ParseToken.
        return ParseToken(await response.Content.ReadAsStringAsync(cancellationToken), response.StatusCode);
    }

    public static CtraderTokenDto ParseToken(string body, HttpStatusCode status)
    {
        JsonElement root;
        try
        {
            using var document = JsonDocument.Parse(body);
            // Clone copies the root out of the document so it stays valid after the using block
            // disposes the document.
            root = document.RootElement.Clone();
        }
        catch (JsonException)
        {
            // Any body that is not JSON, including an empty one, ends here as Unknown rather than
            // Auth.
            throw new BrokerRequestException(BrokerErrorKind.Unknown, $"cTrader's token service answered {(int)status} without JSON.");
        }

        var errorCode = Text(root, "errorCode", "error");
        var accessToken = Text(root, "accessToken", "access_token");
        var refreshToken = Text(root, "refreshToken", "refresh_token");

        // Success needs both tokens as non-empty strings and no error field; a root that is an
        // array or a number also lands here, since Text returns null for anything but an object.
        if (!string.IsNullOrEmpty(errorCode) || string.IsNullOrEmpty(accessToken) || string.IsNullOrEmpty(refreshToken))
        {
            var description = Text(root, "description", "error_description");
            // The message prefers description, then the error code, then the HTTP status, e.g.
            // "HTTP 400" when the body is just {}.
            throw new BrokerRequestException(BrokerErrorKind.Auth,
                "cTrader refused the token request: " + (description ?? errorCode ?? $"HTTP {(int)status}"), errorCode);
        }

        // A missing or unreadable lifetime becomes 0, and a negative one is clamped to 0, so
        // ExpiresIn is never negative; "expires_in": "3600" gives one hour.
        var lifetime = Number(root, "expiresIn", "expires_in") ?? 0L;
        return new CtraderTokenDto
        {
            AccessToken = accessToken!,
            RefreshToken = refreshToken!,
            ExpiresIn = TimeSpan.FromSeconds(Math.Max(0L, lifetime)),
        };
    }

    /// <summary>
    /// Names are tried in order (camelCase, then snake_case); values that are not strings,
    /// including numbers and JSON null, count as absent.
    /// </summary>
    private static string? Text(JsonElement root, params string[] names)
    {
        foreach (var name in names)
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
                return value.GetString();
        return null;
    }

    private static long? Number(JsonElement root, params string[] names)
    {
        foreach (var name in names)
            if (root.ValueKind == JsonValueKind.Object && root.TryGetProperty(name, out var value))
            {
                // A fractional number such as 3600.5 fails TryGetInt64, and the next name is tried
                // instead.
                if (value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out var number)) return number;
                if (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out number)) return number;
            }
        return null;
    }
}
