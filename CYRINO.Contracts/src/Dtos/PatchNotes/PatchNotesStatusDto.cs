using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.PatchNotes;

/// <summary>
/// Everything the What's New dialog has to show: the releases and the state, with its reason on a failure.
/// </summary>
public class PatchNotesStatusDto
{
	/// <summary>The state of the fetch.</summary>
	public PatchNotesState State { get; set; }

	/// <summary>The version the Client is running.</summary>
	public string CurrentVersion { get; set; } = string.Empty;

	/// <summary>The releases.</summary>
	public List<PatchNotesReleaseDto> Releases { get; set; } = new();

	/// <summary>When the notes were fetched.</summary>
	public DateTimeOffset? FetchedAt { get; set; }

	/// <summary>The reason of the failure. <c>null</c> when the notes were fetched.</summary>
	public string? Error { get; set; }
}
