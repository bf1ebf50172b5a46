/*
 * Key check outcome as flags (accepted, needs log-in, unreachable) plus optional error text.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountKeyCheckResultDto
{
    public bool IsAccepted { get; set; }
    public bool NeedsLogIn { get; set; }
    public bool IsUnreachable { get; set; }
    public string? Error { get; set; }
}
