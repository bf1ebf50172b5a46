/*
 * One tweet with author, time, text and cashtags. Retweeted and Quoted each nest another
 * XTweetDto, so readers must handle null at every level.
 */
namespace CYRINO.Contracts.Dtos.X;

public class XTweetDto
{
    public string Id { get; set; } = string.Empty;
    public string AuthorScreenName { get; set; } = string.Empty;
    public string AuthorName { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
    public string Text { get; set; } = string.Empty;
    public IReadOnlyList<string> Cashtags { get; set; } = Array.Empty<string>();

    public XTweetDto? Retweeted { get; set; }

    public XTweetDto? Quoted { get; set; }

    public bool IsPinned { get; set; }
}
