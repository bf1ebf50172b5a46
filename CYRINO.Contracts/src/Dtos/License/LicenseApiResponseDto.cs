namespace CYRINO.Contracts.Dtos.License;

/// <summary>
/// The raw shape of what came back from a license API call.
/// </summary>
public class LicenseApiResponseDto
{
	/// <summary>The status code of the answer, <c>null</c> when no answer came back.</summary>
	public int? StatusCode { get; set; }

	/// <summary>The body of the answer, an empty string when there was none.</summary>
	public string Body { get; set; } = string.Empty;

	/// <summary>True when the call timed out.</summary>
	public bool IsTimedOut { get; set; }

	/// <summary>Why the call failed, <c>null</c> otherwise.</summary>
	public string? Error { get; set; }
}
