/*
 * Describes one published application release: its tag, optional publish time, page link, notes
 * body and downloadable assets.
 */
using System.Collections.Generic;

namespace CYRINO.Contracts.Dtos.Updates;

public class AppReleaseDto
{
    public string Tag { get; set; } = string.Empty;
    public DateTimeOffset? PublishedAt { get; set; }
    public string PageUrl { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
    public List<AppReleaseAssetDto> Assets { get; set; } = [];
}
