/*
 * An app account session: both tokens may be null, and each carries its own expiry time.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountSessionDto
{
    public long Id { get; set; }
    public string Username { get; set; } = string.Empty;
    public string? AccessToken { get; set; }
    public string? RefreshToken { get; set; }
    public DateTimeOffset AccessTokenExpiresAt { get; set; }
    public DateTimeOffset RefreshTokenExpiresAt { get; set; }
}
