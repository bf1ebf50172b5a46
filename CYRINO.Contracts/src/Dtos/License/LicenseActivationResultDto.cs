namespace CYRINO.Contracts.Dtos.License;

/// <summary>
/// What a trader is shown once a key has been entered and activation has been tried.
/// </summary>
public class LicenseActivationResultDto
{
	/// <summary>The license status after the activation.</summary>
	public LicenseStatusDto Status { get; set; } = new LicenseStatusDto();

	/// <summary>Whether the key is now activated on this device.</summary>
	public bool IsActivated => Error == null;

	/// <summary>
	/// Why no activation was made, or <c>null</c> when <see cref="IsActivated"/>.
	/// </summary>
	public string? Error { get; set; }

	/// <summary>True when <see cref="Error"/> is the activation limit of the key.</summary>
	public bool IsActivationLimitReached { get; set; }

	/// <summary>True when the license server was not reached.</summary>
	public bool IsUnreachable { get; set; }

	/// <summary>True when activation is not possible before the trader has signed in.</summary>
	public bool NeedsLogIn { get; set; }
}
