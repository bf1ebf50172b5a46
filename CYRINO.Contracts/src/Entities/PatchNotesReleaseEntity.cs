/*
 * One release's notes: its tag, an optional publish time, a page URL and the body text.
 */
namespace CYRINO.Contracts.Entities;

public class PatchNotesReleaseEntity
{
    public string Tag { get; set; } = string.Empty;
    public DateTimeOffset? PublishedAt { get; set; }
    public string PageUrl { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
}
