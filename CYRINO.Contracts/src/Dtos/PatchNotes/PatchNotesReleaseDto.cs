namespace CYRINO.Contracts.Dtos.PatchNotes;

/// <summary>A release and what it changed.</summary>
public class PatchNotesReleaseDto
{
	/// <summary>The version number of the release.</summary>
	public string Version { get; set; } = string.Empty;

	/// <summary>The page of the release on the website, to open for the full details.</summary>
	public string PageUrl { get; set; } = string.Empty;

	/// <summary>When the release was published.</summary>
	public DateTimeOffset? PublishedAt { get; set; }

	/// <summary>The changes the release made.</summary>
	public List<PatchNoteEntryDto> Entries { get; set; } = new();

	/// <summary><c>true</c> for the current release.</summary>
	public bool IsCurrent { get; set; }
}

/// <summary>One change a release made.</summary>
public class PatchNoteEntryDto
{
	/// <summary>The text of the change.</summary>
	public string Text { get; set; } = string.Empty;

	/// <summary>The pull request number. <c>null</c> when the entry has none.</summary>
	public int? PullRequestNumber { get; set; }
}
