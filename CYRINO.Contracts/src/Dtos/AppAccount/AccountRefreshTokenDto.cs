/*
 * Carries one refresh token string, empty until set.
 */
namespace CYRINO.Contracts.Dtos.AppAccount;

public class AccountRefreshTokenDto
{
    public string RefreshToken { get; set; } = string.Empty;
}
