/*
 * Contract for creating a ticket asynchronously from a request and for reading a requested number
 * of log lines.
 */
using CYRINO.Contracts.Dtos.Tickets;
using CYRINO.Contracts.Requests.Tickets;

namespace CYRINO.Contracts.Interfaces.IManagers;

public interface ITicketManager
{
    Task<TicketResultDto> CreateAsync(CreateTicketRequest request, CancellationToken cancellationToken = default);
    IReadOnlyList<string> GetLogLines(int lineCount);
}
