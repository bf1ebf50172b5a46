/*
 * Describes one feed entry: an id and title, optional summary, link and time, and category and
 * symbol lists that default to empty arrays.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Contracts.Dtos.Feeds;

public class FeedItemDto
{
    public string Id { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public string? Summary { get; set; }
    public string? Url { get; set; }
    public DateTimeOffset? Time { get; set; }
    public IReadOnlyList<string> Categories { get; set; } = Array.Empty<string>();
    public IReadOnlyList<string> Symbols { get; set; } = Array.Empty<string>();
}
