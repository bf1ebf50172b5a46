using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.License;

/// <summary>
/// What the sign-in step led to.
/// </summary>
public class LicenseStartResultDto
{
	/// <summary>The state the sign-in reached.</summary>
	public LicenseStartStep Step { get; set; }

	/// <summary>The status as it stands now.</summary>
	public LicenseStatusDto Status { get; set; } = new LicenseStatusDto();

	/// <summary>What was said about how to continue, <c>null</c> when there is nothing to say.</summary>
	public string? Message { get; set; }

	/// <summary>The address the code email went to, so the trader can be told which one to look in.</summary>
	public string? Email { get; set; }

	/// <summary>
	/// True when the trader may enter a key right away.
	/// </summary>
	public bool CanEnterKey { get; set; }

	/// <summary>True when the activation limit of the key has been reached.</summary>
	public bool IsActivationLimitReached { get; set; }
}
