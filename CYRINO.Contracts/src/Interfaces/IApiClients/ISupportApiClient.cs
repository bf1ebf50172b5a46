using CYRINO.Contracts.Dtos.AppAccount;
using CYRINO.Contracts.Dtos.Tickets;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// HTTP client for the CYRINO site's support-ticket intake (<c>api/support/tickets</c>):
/// submits a ticket - optionally authenticated by the app account's access token -
/// and returns the acceptance result.
/// </summary>
public interface ISupportApiClient
{
    /// <summary>
    /// With a null accessToken the ticket is sent without authentication.
    /// </summary>
    Task<SiteApiResponseDto> CreateTicketAsync(SupportTicketDto ticket, string? accessToken, CancellationToken cancellationToken = default);
}
