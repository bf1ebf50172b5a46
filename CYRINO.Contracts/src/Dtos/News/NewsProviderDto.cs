using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.News;

/// <summary>A news source the active account is entitled to.</summary>
public class NewsProviderDto
{
	/// <summary>The stable id of the source.</summary>
	public string SourceId { get; set; } = string.Empty;

	/// <summary>The short code the broker gives the source.</summary>
	public string Code { get; set; } = string.Empty;

	/// <summary>The user-facing name of the source.</summary>
	public string Name { get; set; } = string.Empty;

	/// <summary>What the source supports.</summary>
	public NewsSourceCapabilities Capabilities { get; set; } = NewsSourceCapabilities.All;

	/// <summary>True when the source is selected by default.</summary>
	public bool SelectedByDefault { get; set; } = true;
}
