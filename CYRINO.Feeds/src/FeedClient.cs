using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using DrabeTia.Validation.Contracts;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Feeds;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IApiClients;
using Microsoft.Extensions.Logging;

namespace CYRINO.Feeds;

/// <summary>
/// Fetches the RSS / Atom feeds of the configured news sources.
/// </summary>
/// <param name="http">The HTTP client (built by <see cref="CreateHttpClient"/>).</param>
/// <param name="timeProvider">Supplies the current time (spacing between two requests to one host).</param>
/// <remarks>
/// <para>
/// Sources rarely allow anonymous clients, so the client provides the headers they need
/// (`User-Agent`, `Accept` – see <see cref="FeedNewsConstants.UserAgent"/>). Fetches are conditional:
/// the request carries the `ETag` / `Last-Modified` values from the previous read
/// (<see cref="FeedConditionsDto"/>) and an unchanged feed answers with 304 Not Modified without a Body. Two requests to
/// the same host are at least <see cref="FeedNewsConstants.HostRequestSpacing"/> apart.
/// </para>
/// <para>
/// Failed sources (not a feed, DNS, HTTP error, timeout) raise <see cref="FeedServiceException"/> – the
/// caller decides whether it fails.
/// </para>
/// </remarks>
public sealed class FeedClient(
    HttpClient http,
    TimeProvider timeProvider,
    ILogger<FeedClient>? logger = null
    ) : IFeedClient
{
    private const int FollowedPageMaxBytes = 2_000_000;

    /// <summary>
    /// Builds the <see cref="HttpClient"/> for the feed source.
    /// </summary>
    /// <param name="handler">Tests substitute the network by a fake handler; if not set, it has gzip / deflate / brotli decompression enabled.</param>
    /// <param name="logger">Request tracing (see <see cref="LoggingHttpHandler"/>): method, URL, status and duration; <c>null</c> disables it.</param>
    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null)
    {
        // The logging handler wraps whichever handler is used, so a fake handler in tests is
        // traced too.
        HttpClient client = new(LoggingHttpHandler.Wrap(handler ?? new SocketsHttpHandler {
            AutomaticDecompression = DecompressionMethods.All,
        }, logger)) {
            Timeout = FeedNewsConstants.HttpTimeout,
        };

        // "0.0.0" for an assembly without version information.
        string version = typeof(FeedClient).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
        // TryAddWithoutValidation keeps a User-Agent that the strict header parser might reject
        // from throwing at startup.
        client.DefaultRequestHeaders.TryAddWithoutValidation(
            "User-Agent", FeedNewsConstants.UserAgent(version));
        client.DefaultRequestHeaders.TryAddWithoutValidation(
            "Accept", "application/rss+xml, application/atom+xml, application/xml;q=0.9, text/xml;q=0.9, */*;q=0.5");

        return client;
    }

    private readonly Lock _lock = new();
    private readonly Dictionary<string, HostGate> _hosts = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Fetches the feed; with <paramref name="conditions"/> it is conditional.
    /// </summary>
    public async Task<FeedResponseDto> GetAsync(
        string url,
        FeedConditionsDto? conditions = null,
        CancellationToken cancellationToken = default)
    {
        using HttpRequestMessage request = new(HttpMethod.Get, url);

        // A stored ETag that does not parse is dropped and the request goes out without
        // If-None-Match rather than failing.
        if (conditions?.ETag is { } etag && EntityTagHeaderValue.TryParse(etag, out EntityTagHeaderValue? entityTag))
            request.Headers.IfNoneMatch.Add(entityTag);

        if (conditions?.LastModified is { } lastModified)
            request.Headers.IfModifiedSince = lastModified;

        return await SendAsync(url, request, async response => {
            // Unchanged: the source sends an empty 304 – no Body, no parsing. The fetcher keeps the old items.
            if (response.StatusCode == HttpStatusCode.NotModified)
                return new FeedResponseDto { NotModified = true, Conditions = conditions ?? new FeedConditionsDto() };

            EnsureSuccess(url, response);

            await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            FeedResponseDto feed;
            try {
                feed = FeedParser.Parse(stream);
            }
            catch (System.Xml.XmlException ex) {
                // Not a feed (login page, empty response…): that is a source error, not a Bug.
                throw new FeedServiceException(Message(url, $"not a feed ({ex.Message})"), ex);
            }

            // Taken from this response only: a source that sends neither header yields empty
            // conditions and the next fetch is unconditional.
            feed.Conditions = new FeedConditionsDto {
                ETag = response.Headers.ETag?.ToString(),
                LastModified = response.Content.Headers.LastModified,
            };

            return feed;
        }, cancellationToken);
    }

    /// <summary>
    /// Fetches a page and returns its Body as text – for page scraping when the source offers no feed.
    /// </summary>
    public Task<string> GetTextAsync(string url, CancellationToken cancellationToken = default) =>
        SendAsync(url, new HttpRequestMessage(HttpMethod.Get, url), async response => {
            EnsureSuccess(url, response);

            // ENFORCE: a page is at most 2 MB – a longer Body is no normal page.
            // Capped even when the Content-Length lies.
            if (response.Content.Headers.ContentLength > FollowedPageMaxBytes)
                throw new FeedServiceException(Message(url, "the page is too large"));

            await using Stream stream = await response.Content.ReadAsStreamAsync(cancellationToken);
            // Allocated at the full cap for every page, whatever its real size.
            byte[] buffer = new byte[FollowedPageMaxBytes];
            int length = 0, read;
            // Stops at the buffer end even if the stream has more, so a Body without or with a
            // wrong Content-Length is cut at 2,000,000 bytes instead of failing; the text then
            // holds only that prefix.
            while (length < buffer.Length && (read = await stream.ReadAsync(buffer.AsMemory(length), cancellationToken)) > 0)
                length += read;

            string? charset = response.Content.Headers.ContentType?.CharSet;
            Encoding encoding = Encoding.UTF8;
            try {
                if (!string.IsNullOrEmpty(charset))
                    encoding = Encoding.GetEncoding(charset.Trim('"'));
            }
            catch (ArgumentException ex) {
                logger?.LogDebug(ex, "{Url}: unknown charset {Charset}, read as UTF-8", url, charset);
            }

            return encoding.GetString(buffer, 0, length);
        }, cancellationToken);

    /// <summary>
    /// Sends; throttles the requests to one host; maps controlled failures to <see cref="FeedServiceException"/>.
    /// </summary>
    private async Task<T> SendAsync<T>(
        string url,
        HttpRequestMessage request,
        Func<HttpResponseMessage, Task<T>> read,
        CancellationToken cancellationToken)
    {
        // Gates are keyed by host name case-insensitively, so different ports or schemes on one
        // host share one gate; entries are never removed.
        HostGate gate = GetGate(request.RequestUri!.Host);

        // One request per host at a time: the semaphore is held across the spacing wait, the send
        // and the body read, so a second caller for the same host queues here until the first one
        // has finished reading.
        await gate.Semaphore.WaitAsync(cancellationToken);
        try {
            // Fewer than HostRequestSpacing since the last request: wait first.
            TimeSpan wait = gate.LastRequest + FeedNewsConstants.HostRequestSpacing - timeProvider.GetUtcNow();
            if (wait > TimeSpan.Zero)
                await Task.Delay(wait, timeProvider, cancellationToken);

            // Stamped before sending, so the spacing counts from the start of the previous
            // request, not from when its body finished downloading.
            gate.LastRequest = timeProvider.GetUtcNow();

            using HttpResponseMessage response = await http.SendAsync(request,
                HttpCompletionOption.ResponseHeadersRead, cancellationToken);

            // The body is read while the host gate is still held.
            return await read(response);
        }
        catch (HttpRequestException ex) {
            throw new FeedServiceException(Message(url, ex.Message), ex);
        }
        catch (TaskCanceledException ex) when (!cancellationToken.IsCancellationRequested) {
            throw new FeedServiceException(
                Message(url, $"no answer within {(int)FeedNewsConstants.HttpTimeout.TotalSeconds} s"), ex);
        }
        finally {
            // Disposed here because GetTextAsync creates the request without a using; GetAsync's
            // using then disposes it a second time, which HttpRequestMessage tolerates.
            request.Dispose();
            gate.Semaphore.Release();
        }
    }

    private HostGate GetGate(string host)
    {
        using Lock.Scope scope = _lock.EnterScope();
        if (!_hosts.TryGetValue(host, out HostGate? gate))
            _hosts[host] = gate = new HostGate();

        return gate;
    }

    private static void EnsureSuccess(string url, HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
            throw new FeedServiceException(
                Message(url, $"HTTP {(int)response.StatusCode} {response.ReasonPhrase}".Trim()));
    }

    private sealed class HostGate
    {
        public SemaphoreSlim Semaphore { get; } = new(1, 1);
        /// <summary>
        /// MinValue makes the first wait strongly negative, so the first request to a host goes out
        /// at once.
        /// </summary>
        public DateTimeOffset LastRequest { get; set; } = DateTimeOffset.MinValue;
    }

    private static string Message(string url, string reason)
    {
        // A relative or malformed URL is reported as it stands.
        string host = Uri.TryCreate(url, UriKind.Absolute, out Uri? uri) ? uri.Host : url;

        return NewsValidationCodes.FeedNotRead.GetValidationMessage(host, reason);
    }
}
