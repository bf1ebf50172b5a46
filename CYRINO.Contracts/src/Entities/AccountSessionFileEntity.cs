/*
 * A session record that keeps the token as two strings, TokenProtection and TokenData, together
 * with the expiry time and the username.
 */
namespace CYRINO.Contracts.Entities;

public class AccountSessionFileEntity {
  public long Id { get; set; }
  public string TokenProtection { get; set; } = string.Empty;
  public string TokenData { get; set; } = string.Empty;
  public DateTimeOffset RefreshTokenExpiresAt { get; set; }
  public string Username { get; set; } = string.Empty;
}
