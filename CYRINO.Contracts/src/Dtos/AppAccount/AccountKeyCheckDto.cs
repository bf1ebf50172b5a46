/*
 * Carries a single key string to check, starting empty.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountKeyCheckDto
{
    public string Key { get; set; } = string.Empty;
}
