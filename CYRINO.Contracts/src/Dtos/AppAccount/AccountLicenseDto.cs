/*
 * An app account license; Id and Key are nullable, and IsBeta marks beta licenses.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountLicenseDto
{
    public string? Id { get; set; }
    public string? Key { get; set; }
    public bool IsBeta { get; set; }
}
