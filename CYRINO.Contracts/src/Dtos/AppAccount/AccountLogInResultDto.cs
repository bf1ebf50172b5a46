namespace CYRINO.Contracts.Dtos.AppAccount;

// Outcome of a log-in; Username is set only on success.
public class AccountLogInResultDto
{
    public string? Username { get; set; }
    public string? Error { get; set; }
    /// <summary>
    /// Success depends only on Username, so a success must never leave it null.
    /// </summary>
    public bool IsSuccess => Username != null;
}
