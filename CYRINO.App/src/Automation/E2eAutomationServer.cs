/*
 * Runs an HTTP listener on the loopback address at the given port and answers three paths. "/ping"
 * returns a fixed object, "/windows" returns the locator's window titles, and "/control" waits for
 * a control described by the query string. The accept loop hands each request to HandleAsync on
 * its own task and keeps running until the stopping token fires. Every request gets a status code:
 * 503 while the locator is not ready, 400 for an unknown path or unparsable query, 200 with a JSON
 * body, or 500 on failure.
 */
using System.Net;
using System.Text.Json;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IProcesses;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Automation;

// Local-only end-to-end automation endpoint, listening on the loopback address.
public sealed class E2eAutomationServer : BackgroundService
{
    /// <summary>
    /// Web defaults serialize property names in camelCase, so the anonymous objects come out as
    /// "ok" and "error".
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly int _port;
    private readonly IE2eControlLocator _locator;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<E2eAutomationServer> _logger;

    public E2eAutomationServer(int port, IE2eControlLocator locator, TimeProvider timeProvider, ILogger<E2eAutomationServer> logger)
    {
        _port = port;
        _locator = locator;
        _timeProvider = timeProvider;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        using var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{_port}/");
        listener.Start();
        _logger.LogWarning("E2E automation endpoint listening on 127.0.0.1:{Port}", _port);

        // Stopping the listener on cancellation makes the pending GetContextAsync throw, and the
        // filtered catch below turns that into a loop exit instead of a crash.
        await using var stop = stoppingToken.Register(listener.Stop);
        while (!stoppingToken.IsCancellationRequested)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception) when (stoppingToken.IsCancellationRequested)
            {
                break;
            }

            // A search waits on the matched control itself, so each request is answered on its own task
            // instead of blocking the listener.
            _ = Task.Run(() => HandleAsync(context, stoppingToken), stoppingToken);
        }
    }

    /// <summary>
    /// Every exit path, including the early 503 return, ends in the finally block, which closes the
    /// response.
    /// </summary>
    private async Task HandleAsync(HttpListenerContext context, CancellationToken cancellationToken)
    {
        var response = context.Response;
        try
        {
            var query = context.Request.QueryString;

            // Searching marshals onto the UI thread and so cannot answer while the app is not ready.
            if (!_locator.IsReady)
            {
                response.StatusCode = 503;
                return;
            }

            // The switch yields null for any other path, or when ParseControlRequest returns null
            // for "/control"; a null body becomes a 400 with the error object.
            var body = context.Request.Url?.AbsolutePath switch
            {
                "/ping" => (object?) new { ok = true },
                "/windows" => await _locator.GetWindowTitlesAsync(),
                "/control" when E2eHelpers.ParseControlRequest(name => query[name]) is { } control
                    => await E2eHelpers.WaitAsync(control, _locator.FindAsync, _timeProvider, cancellationToken),
                _ => null
            };

            response.StatusCode = body is null ? 400 : 200;
            response.ContentType = "application/json";
            await JsonSerializer.SerializeAsync(
                response.OutputStream,
                body ?? new { error = "Unknown path or a request without id, text or contains." },
                Json,
                cancellationToken);
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // After cancellation this catch does not apply, so the exception leaves the task, but
            // the finally block still closes the response.
            _logger.LogWarning(ex, "E2E automation request failed");
            response.StatusCode = 500;
        }
        finally
        {
            response.Close();
        }
    }
}
