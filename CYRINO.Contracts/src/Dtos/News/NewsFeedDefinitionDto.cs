using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.News;

/// <summary>A news feed the Client knows how to ask the broker about.</summary>
public class NewsFeedDefinitionDto
{
	/// <summary>What kind of source it is.</summary>
	public NewsFeedKind Kind { get; init; }

	/// <summary>The stable id of the source.</summary>
	public string Code { get; init; } = string.Empty;

	/// <summary>The user-facing name of the source.</summary>
	public string Name { get; init; } = string.Empty;

	/// <summary>The URL of the feed per instrument, <c>null</c> where there is none.</summary>
	public string? SymbolUrl { get; init; }

	/// <summary>The URL, or URLs, for a whole-market feed.</summary>
	public IReadOnlyList<string> BroadUrls { get; init; } = Array.Empty<string>();

	/// <summary>True when the source tags every story with the symbols of the instruments it mentions.</summary>
	public bool TagsSymbols { get; init; }

	/// <summary>How often the feed is polled.</summary>
	public TimeSpan PollInterval { get; init; }

	/// <summary>True when the source is selected by default.</summary>
	public bool SelectedByDefault { get; init; }
}
