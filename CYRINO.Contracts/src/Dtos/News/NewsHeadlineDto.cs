namespace CYRINO.Contracts.Dtos.News;

/// <summary>One headline off a news feed, tied to the instruments it mentions.</summary>
public class NewsHeadlineDto
{
	/// <summary>The id of the source the headline came from.</summary>
	public string SourceId { get; set; } = string.Empty;

	/// <summary>The id of the feed the stories were polled from.</summary>
	public string ProviderCode { get; set; } = string.Empty;

	/// <summary>The id of the individual article, which is what the article is fetched with.</summary>
	public string ArticleId { get; set; } = string.Empty;

	/// <summary>The headline, in the words the source published it in.</summary>
	public string Headline { get; set; } = string.Empty;

	/// <summary>UTC.</summary>
	public DateTimeOffset Time { get; set; }

	/// <summary>The language the source tags the story with, <c>null</c> when it does not.</summary>
	public string? Language { get; set; }

	/// <summary>From negative to positive, how bad to good the source thinks the news is, <c>null</c> when it does not say.</summary>
	public double? Sentiment { get; set; }

	/// <summary>How sure the source is of <see cref="Sentiment"/>, from 0 to 1, <c>null</c> when there is no sentiment to be sure of.</summary>
	public double? Confidence { get; set; }

	/// <summary>The id of the contract the story is about.</summary>
	public int ContractId { get; set; }

	/// <summary>The key of the instrument the story is about.</summary>
	public string InstrumentKey { get; set; } = string.Empty;

	/// <summary>The story's ticker.</summary>
	public string Symbol { get; set; } = string.Empty;

	/// <summary>Every ticker the source says the story is about.</summary>
	public IReadOnlyList<string> Symbols { get; set; } = Array.Empty<string>();

	/// <summary>What the story is about, <c>null</c> when the source has not summarised it.</summary>
	public string? Summary { get; set; }

	/// <summary>The address of the story, <c>null</c> when there is none.</summary>
	public string? Url { get; set; }

	/// <summary>The broker the story was read from.</summary>
	public CYRINO.Contracts.Enums.BrokerKind Broker { get; set; }
}
