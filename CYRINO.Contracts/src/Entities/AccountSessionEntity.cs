/*
 * Stores a session's refresh token, its expiry time and the username under a numeric id.
 */
namespace CYRINO.Contracts.Entities;

public class AccountSessionEntity {
  public long Id { get; set; }
  public string RefreshToken { get; set; } = string.Empty;
  public DateTimeOffset RefreshTokenExpiresAt { get; set; }
  public string Username { get; set; } = string.Empty;
}
