namespace CYRINO.Contracts.Requests.AppAccount;

/// <summary>
/// RegistrationId takes precedence. Email and Password are read only when it is null.
/// </summary>
public class VerifyAccountRequest
{
    /// <summary>The pending registration to verify, as returned by the initial sign-up call.</summary>
    public long? RegistrationId { get; set; }

    /// <summary>The 6-digit code the user received by email.</summary>
    public string Code { get; set; }

    /// <summary>Resend fallback, used only when <see cref="RegistrationId"/> is not supplied.</summary>
    public string Email { get; set; }

    /// <summary>Resend fallback, used only when <see cref="RegistrationId"/> is not supplied.</summary>
    public string Password { get; set; }
}
