using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.License;

/// <summary>
/// What the Client shows about the trader's license, and what decides whether they are asked for one.
/// </summary>
public class LicenseStatusDto
{
	/// <summary>Where the license stands.</summary>
	public LicenseState State { get; set; }

	/// <summary>
	/// The key with most of it masked, empty until one has been entered.
	/// </summary>
	public string MaskedKey { get; set; } = string.Empty;

	/// <summary>Whether the trader is licensed.</summary>
	public bool IsLicensed { get; set; }

	/// <summary>True when a key has been entered at some point, whether it is still valid or not.</summary>
	public bool HasKey { get; set; }

	/// <summary>The last time the key was confirmed against the server.</summary>
	public DateTimeOffset? LastValidatedAt { get; set; }

	/// <summary>The last time a check was attempted, <c>null</c> when
	/// that has never been done.</summary>
	public DateTimeOffset? LastCheckedAt { get; set; }

	/// <summary>How <see cref="LastCheckedAt"/> ended, <c>null</c> when no check has run.</summary>
	public LicenseCheckOutcome? LastOutcome { get; set; }

	/// <summary>When the grace period for an unreachable server ends, <c>null</c> otherwise.</summary>
	public DateTimeOffset? GraceEndsAt { get; set; }

	/// <summary>When the key expires, <c>null</c> for a key which never does.</summary>
	public DateTimeOffset? ExpiresAt { get; set; }

	/// <summary>True when the key runs for a fixed term.</summary>
	public bool IsFixedTerm { get; set; }

	/// <summary>True when the key expires soon.</summary>
	public bool IsExpiringSoon { get; set; }

	/// <summary>True when the key is a Beta tester's key.</summary>
	public bool IsBeta { get; set; }

	/// <summary>The id of the license key, <c>null</c> where it is not known.</summary>
	public string? LicenseKeyId { get; set; }

	/// <summary>The title put on the license.</summary>
	public string Label { get; set; } = string.Empty;

	/// <summary>Why something went wrong, <c>null</c> when nothing went wrong.</summary>
	public string? Message { get; set; }
}
