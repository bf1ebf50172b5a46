/*
 * Reports the outcome of submitting a ticket; success depends only on Url being non-null, whatever
 * Error or Number hold.
 */
namespace CYRINO.Contracts.Dtos.Tickets;

public class TicketResultDto
{
    public int? Number { get; set; }
    public string? Url { get; set; }
    public string? Error { get; set; }
    public int DroppedLogLines { get; set; }
    public bool NeedsLogIn { get; set; }

    public bool IsSuccess => Url != null;
}
