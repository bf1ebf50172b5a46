using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.License;

/// <summary>
/// The outcome of one revalidation of a key.
/// </summary>
public class LicenseCheckResultDto
{
	/// <summary>What the outcome was.</summary>
	public LicenseCheckOutcome Outcome { get; set; }

	/// <summary>The activation that was confirmed, <c>null</c> when there was none.</summary>
	public string? ActivationId { get; set; }

	/// <summary>When the key expires, <c>null</c> where it has no time limit or the answer said nothing about one.</summary>
	public DateTimeOffset? ExpiresAt { get; set; }

	/// <summary>More about the outcome, where there is any.</summary>
	public string? Detail { get; set; }
}
