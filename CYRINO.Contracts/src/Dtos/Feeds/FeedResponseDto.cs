/*
 * Returns a feed's title and items, a NotModified flag, and the ETag and Last-Modified conditions.
 */
using System;
using System.Collections.Generic;

namespace CYRINO.Contracts.Dtos.Feeds;

public class FeedResponseDto
{
    public bool NotModified { get; set; }
    public string? Title { get; set; }
    public IReadOnlyList<FeedItemDto> Items { get; set; } = Array.Empty<FeedItemDto>();
    public FeedConditionsDto Conditions { get; set; } = new();
}
