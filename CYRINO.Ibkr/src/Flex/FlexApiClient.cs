using System.Globalization;
using System.Net;
using System.Xml.Linq;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Exceptions;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Http;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Requests.Flex;
using DrabeTia.Validation.Contracts;
using Microsoft.Extensions.Logging;

namespace CYRINO.Ibkr.Flex;

/// <summary>
/// The IBKR Flex Web Service (v3): SendRequest hands out a reference code, GetStatement answers with the statement
/// once IB has generated it. Retryable Flex errors are retried within IB's pacing (one request a second, ten a
/// minute per token) until <see cref="GiveUpAfter"/>.
/// </summary>
public class FlexApiClient : IFlexApiClient
{
    private const string SendRequestUrl = "https://ndcdyn.interactivebrokers.com/AccountManagement/FlexWebService/SendRequest";
    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(3);
    private static readonly TimeSpan GiveUpAfter = TimeSpan.FromMinutes(5);

    private readonly HttpClient _http;
    private readonly TimeProvider _timeProvider;
    private readonly ILogger<FlexApiClient> _logger;
    private readonly RequestThrottle _perSecond;
    private readonly RequestThrottle _perMinute;

    public FlexApiClient(HttpClient http, TimeProvider timeProvider, ILogger<FlexApiClient> logger)
    {
        _http = http;
        _timeProvider = timeProvider;
        _logger = logger;
        _perSecond = new RequestThrottle(1, TimeSpan.FromSeconds(1), timeProvider, logger, "Flex per second");
        _perMinute = new RequestThrottle(10, TimeSpan.FromMinutes(1), timeProvider, logger, "Flex per minute");
    }

    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null) =>
        new(LoggingHttpHandler.Wrap(handler ?? new SocketsHttpHandler { AutomaticDecompression = DecompressionMethods.All }, logger))
        {
            Timeout = TimeSpan.FromMinutes(1),
        };

    public async Task<FlexStatementDto> GetStatementAsync(FlexStatementRequest request, CancellationToken cancellationToken = default)
    {
        DateTimeOffset giveUpAt = _timeProvider.GetUtcNow() + GiveUpAfter;
        string token = Uri.EscapeDataString(request.Token);
        string send = $"{SendRequestUrl}?t={token}&q={Uri.EscapeDataString(request.QueryId)}&v=3";
        if (request.From is { } from && request.To is { } to)
            send += $"&fd={FlexHelpers.FormatRequestDate(from)}&td={FlexHelpers.FormatRequestDate(to)}";

        XDocument sent = await GetUntilReadyAsync(send, giveUpAt, cancellationToken);
        string reference = sent.Root?.Element("ReferenceCode")?.Value ?? throw NotFlex();
        string statementUrl = sent.Root.Element("Url")?.Value ?? throw NotFlex();
        _logger.LogInformation("Flex statement requested (query {QueryId}, {From} to {To}): reference {Reference}", request.QueryId, request.From, request.To, reference);

        XDocument statement = await GetUntilReadyAsync($"{statementUrl}?t={token}&q={Uri.EscapeDataString(reference)}&v=3", giveUpAt, cancellationToken);
        return FlexStatementParser.Parse(statement, FlexHelpers.GetStatementTimeZone());
    }

    /// <summary>
    /// The first answer that isn't a retryable Flex error: a Success response or a statement. A Fail response
    /// throws with IB's code.
    /// </summary>
    private async Task<XDocument> GetUntilReadyAsync(string url, DateTimeOffset giveUpAt, CancellationToken cancellationToken)
    {
        while (true)
        {
            await _perMinute.WaitAsync(cancellationToken);
            await _perSecond.WaitAsync(cancellationToken);

            string text;
            try
            {
                text = await _http.GetStringAsync(url, cancellationToken);
            }
            catch (Exception ex) when (ex is HttpRequestException || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
            {
                throw new FlexServiceException(FlexValidationCodes.FVC_017.GetValidationMessage(ex.Message), null, ex);
            }

            XDocument document = FlexStatementParser.TryLoad(text) ?? throw NotFlex();
            if (document.Root?.Name.LocalName != "FlexStatementResponse" || document.Root.Element("Status")?.Value == "Success")
                return document;

            int code = int.TryParse(document.Root.Element("ErrorCode")?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed) ? parsed : 0;
            string message = document.Root.Element("ErrorMessage")?.Value ?? string.Empty;
            if (!FlexHelpers.IsRetryable(code))
                throw new FlexServiceException(FlexHelpers.GetErrorMessage(code, message), code);

            if (_timeProvider.GetUtcNow() + RetryDelay > giveUpAt)
                throw new FlexServiceException(FlexValidationCodes.FVC_015.GetValidationMessage(GiveUpAfter.TotalMinutes), code);

            _logger.LogDebug("Flex {Code} ({Message}): trying again in {Delay}", code, message, RetryDelay);
            await Task.Delay(RetryDelay, _timeProvider, cancellationToken);
        }
    }

    private static FlexServiceException NotFlex() => new(FlexValidationCodes.FVC_016.GetValidationMessage());
}
