using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Tickets;

/// <summary>The reporter's description; empty fields are omitted from the body on GitHub.</summary>
public class CreateTicketRequest
{
    /// <summary>The thread kind; defaults to a bug report when omitted.</summary>
    public TicketType? Type { get; set; }

    /// <summary>
    /// All text fields are nullable; empty ones are left out of the body.
    /// </summary>
    public string? Title { get; set; }

    public string? StepsToReproduce { get; set; }

    public string? Workaround { get; set; }

    /// <summary>The built-in feature-request body's wanted answer.</summary>
    public string? Wanted { get; set; }

    /// <summary>Attach the newest log lines.</summary>
    public bool AttachLogs { get; set; }

    /// <summary>How many log lines to attach; defaults when unset or out of range.</summary>
    public int LogLineCount { get; set; }
}
