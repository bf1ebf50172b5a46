using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.News;

/// <summary>One story as the broker hands it back.</summary>
public class NewsArticleDto
{
	/// <summary>What <see cref="Body"/> is.</summary>
	public NewsArticleKind Kind { get; set; }

	/// <summary>The words of the story, HTML or plain text as <see cref="Kind"/> says.</summary>
	public string Body { get; set; } = string.Empty;

	/// <summary>The link to the story, <c>null</c> where there is none.</summary>
	public string? Url { get; set; }
}
