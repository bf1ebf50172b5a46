namespace CYRINO.Contracts.Dtos.News;

/// <summary>
/// What the news panel asks the Client for when it wants the history back the broker has kept.
/// </summary>
public class NewsArchiveQueryDto
{
	/// <summary>The ids of the providers to take the history from.</summary>
	public IReadOnlySet<string> ProviderKeys { get; init; }

	/// <summary>Only the stories on the instrument, <c>null</c> for all of them.</summary>
	public string? Symbol { get; init; }

	/// <summary>The words to search for, <c>null</c> for no search.</summary>
	public string? Text { get; init; }

	/// <summary>Only the stories published before this time, to walk them back a page at a time.</summary>
	/// <remarks><c>null</c> for the newest stories.</remarks>
	public DateTimeOffset? Before { get; init; }

	/// <summary>The most stories to return.</summary>
	public int Limit { get; init; }
}
