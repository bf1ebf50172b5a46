using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.Tickets;
using CYRINO.Contracts.Interfaces.IApiClients;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Services;

/// <summary>The site's support-ticket intake: posts a ticket, with the account's access token when there is one.</summary>
public sealed class SupportApiClient(HttpClient http) : ISupportApiClient
{
    /// <summary>
    /// The ticket intake address is fixed here; only the HTTP client and the access token vary per
    /// call.
    /// </summary>
    private const string TicketsEndpoint = "https://trading-desk.example/api/support/tickets";

    /// <summary>
    /// Built by the shared SiteApiSender with the ticket send timeout; the optional handler and
    /// logger are passed through as given.
    /// </summary>
    public static HttpClient CreateHttpClient(HttpMessageHandler? handler = null, ILogger? logger = null) =>
        SiteApiSender.CreateHttpClient(TicketConstants.SendTimeout, handler, logger);

    /// <summary>
    /// A null access token is passed on as is, and the ticket then goes out without one.
    /// </summary>
    public Task<SiteApiResponseDto> CreateTicketAsync(SupportTicketDto ticket, string? accessToken, CancellationToken cancellationToken = default) =>
        SiteApiSender.SendAsync(http, HttpMethod.Post, TicketsEndpoint, ticket, accessToken, cancellationToken);
}
