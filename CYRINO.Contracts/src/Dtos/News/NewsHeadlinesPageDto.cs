namespace CYRINO.Contracts.Dtos.News;

/// <summary>One page of the history, and whether the broker has any of it left to give back.</summary>
public class NewsHeadlinesPageDto
{
	/// <summary>The headlines.</summary>
	public IReadOnlyList<NewsHeadlineDto> Headlines { get; set; } = Array.Empty<NewsHeadlineDto>();

	/// <summary>True when there may be older stories behind this page, so the news panel keeps asking.</summary>
	public bool HasMore { get; set; }
}
