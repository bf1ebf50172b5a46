namespace CYRINO.Contracts.Dtos.News;

/// <summary>What the broker knows about a story's own words, when it knows any of it.</summary>
public class NewsExtraDataDto
{
	/// <summary>The language the story is in, as the broker tags it, <c>null</c> when it does not.</summary>
	public string? Language { get; set; }

	/// <summary>From negative to positive, how bad to good the broker reads the story as being.</summary>
	public double? Sentiment { get; set; }

	/// <summary>How sure the broker is of <see cref="Sentiment"/>, from 0 to 1.</summary>
	/// <remarks><c>null</c> when there is no sentiment to be sure of.</remarks>
	public double? Confidence { get; set; }
}
