/*
 * Carries the email and password sent to log in to an account.
 */
namespace CYRINO.Contracts.Requests.AppAccount;

public class AccountLogInRequest
{
    public string Email { get; set; }

    public string Password { get; set; }
}
