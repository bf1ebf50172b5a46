/*
 * Carries a nullable license list with log-in and unreachable flags and optional error text.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountLicensesResultDto
{
    public List<AccountLicenseDto>? Licenses { get; set; }
    public bool NeedsLogIn { get; set; }
    public bool IsUnreachable { get; set; }
    public string? Error { get; set; }
}
