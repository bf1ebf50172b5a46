/*
 * A support ticket's type, title and body, sent along with the app version and operating system it
 * came from.
 */
namespace CYRINO.Contracts.Dtos.Tickets;

public class SupportTicketDto
{
    public string Type { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public string AppVersion { get; set; } = string.Empty;
    public string OperatingSystem { get; set; } = string.Empty;
}
