/*
 * Stores an ETag and a Last-Modified time, the HTTP validators used for conditional requests.
 */
using System;

namespace CYRINO.Contracts.Dtos.Feeds;

public class FeedConditionsDto
{
    public string? ETag { get; set; }
    public DateTimeOffset? LastModified { get; set; }
}
