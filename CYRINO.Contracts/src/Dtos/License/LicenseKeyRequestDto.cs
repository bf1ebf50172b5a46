using System.Text.Json.Serialization;

namespace CYRINO.Contracts.Dtos.License;

/// <summary>
/// The JSON body of a license-key API request, used for both activation and revalidation.
/// </summary>
public class LicenseKeyRequestDto
{
	/// <summary>The trader's key exactly as they entered it.</summary>
	[JsonPropertyName("key")] 
	public string Key { get; set; } = string.Empty;

	/// <summary>The organization the key was issued under.</summary>
	[JsonPropertyName("organization_id")]
	public string OrganizationId { get; set; } = string.Empty;

	/// <summary>The activation created on an earlier call, <c>null</c> on the first activation.</summary>
	[JsonPropertyName("activation_id")]
	public string? ActivationId { get; set; }

	/// <summary>The name the device is recorded as.</summary>
	[JsonPropertyName("label")] public string? Label { get; set; }

	/// <summary>Short strings recorded against the activation.</summary>
	[JsonPropertyName("meta")] public Dictionary<string, string>? Meta { get; set; }
}
