/*
 * The credentials of an app account log-in, both empty until set.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountLogInDto
{
    public string Username { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
