namespace CYRINO.Contracts.Dtos.AppAccount;

// Sent with Email and Password; the server's answer carries the registration Id.
public class AccountRegistrationDto
{
    public long Id { get; set; }
    public string Email { get; set; } = string.Empty;
    public string Password { get; set; } = string.Empty;
}
