namespace CYRINO.Contracts.Dtos.AppAccount;

// Result of asking for a working access token; AccessToken is set on success.
public class AccountAccessTokenDto
{
    /// <summary>
    /// A null token comes with NeedsLogIn, IsUnreachable or Error saying why.
    /// </summary>
    public string? AccessToken { get; set; }
    public bool NeedsLogIn { get; set; }
    public bool IsUnreachable { get; set; }
    public string? Error { get; set; }
}
