using System.Diagnostics;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Telemetry;
using Microsoft.Extensions.Logging;

namespace CYRINO.Contracts.Http;

/// <summary>
/// Logs every outbound HTTP request and how long it took. Lets each client's logger stream show
/// where latency actually lives, instead of inferring it from the code.
/// </summary>
public sealed class LoggingHttpHandler : DelegatingHandler
{
    private readonly ILogger _logger;

    public LoggingHttpHandler(ILogger logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// A null logger returns the inner handler unwrapped, so nothing is logged or measured. With
    /// LT_SERVICES_URL set, every request is first sent on to that base (<see cref="MapServiceUrl"/>),
    /// with or without a logger, unless <paramref name="toServices"/> is false.
    /// </summary>
    public static HttpMessageHandler Wrap(HttpMessageHandler inner, ILogger logger, bool toServices = true)
    {
        if (toServices && Environment.GetEnvironmentVariable("LT_SERVICES_URL") is { Length: > 0 })
            inner = new ServicesUrlHandler { InnerHandler = inner };
        return logger == null ? inner : new LoggingHttpHandler(logger) { InnerHandler = inner };
    }

    /// <summary>
    /// With LT_SERVICES_URL (e.g. http://127.0.0.1:5080) set, https://host/path?q becomes
    /// {LT_SERVICES_URL}/host/path?q; unset, or a URL already on that base, is returned as given.
    /// </summary>
    public static Uri MapServiceUrl(Uri url)
    {
        string services = Environment.GetEnvironmentVariable("LT_SERVICES_URL")?.TrimEnd('/');
        return string.IsNullOrEmpty(services) || !url.IsAbsoluteUri || url.AbsoluteUri.StartsWith(services + "/", StringComparison.OrdinalIgnoreCase)
            ? url
            : new Uri(services + "/" + url.Host + url.PathAndQuery);
    }

    private sealed class ServicesUrlHandler : DelegatingHandler
    {
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            if (request.RequestUri is { } url)
                request.RequestUri = MapServiceUrl(url);
            return base.SendAsync(request, cancellationToken);
        }
    }

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // Taken first so the elapsed time also covers the redaction.
        long started = Stopwatch.GetTimestamp();
        // Redacted once, before any log call, so every message uses the redacted form. A null URI
        // is passed through as null.
        string url = LogRedactionHelpers.RedactUrl(request.RequestUri?.ToString());

        try
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            // Measured before logging in every path, so the timing metric is recorded even when
            // the status is an error.
            Measure(request, started);

            // 304 is an expected answer, not a problem.
            LogLevel level = response.IsSuccessStatusCode || response.StatusCode == System.Net.HttpStatusCode.NotModified
                ? LogLevel.Information
                : LogLevel.Warning;

            _logger.Log(level, "HTTP {Method} {Url} -> {StatusCode} {Status} in {ElapsedMs} ms",
                request.Method, url, (int)response.StatusCode, response.StatusCode, ElapsedMs(started));
            return response;
        }
        catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
        {
            // Reached only when the caller's token was cancelled. Other cancellations fall through
            // to the failure path and count as failures.
            Measure(request, started);
            _logger.LogInformation("HTTP {Method} {Url} cancelled or timed out after {ElapsedMs} ms",
                request.Method, url, ElapsedMs(started));
            throw;
        }
        catch (Exception ex)
        {
            Measure(request, started);
            // Only the failure path bumps this counter. Cancellations and error statuses do not.
            TelemetryCounters.Shared.Increment("http.failed", 1L);
            _logger.LogWarning(ex, "HTTP {Method} {Url} failed after {ElapsedMs} ms", request.Method, url, ElapsedMs(started));
            throw;
        }
    }

    // Keyed by host, which is what separates CYRINO's own API from the outbound calls the server
    // makes, without the path turning every record id into its own metric.
    private static void Measure(HttpRequestMessage request, long started)
    {
        string host = request.RequestUri?.Host;
        // A missing or empty host falls under "http.unknown".
        TelemetryCounters.Shared.Measure("http." + (host is { Length: > 0 } ? host : "unknown"),
            Stopwatch.GetElapsedTime(started));
    }

    private static long ElapsedMs(long started)
    {
        // Truncates toward zero, so 12.9 ms logs as 12.
        return (long)Stopwatch.GetElapsedTime(started).TotalMilliseconds;
    }
}
