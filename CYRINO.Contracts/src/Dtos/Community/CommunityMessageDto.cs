/*
 * One text message posted in a community, naming its author by id and name, and stamped with its
 * send time.
 */
namespace CYRINO.Contracts.Dtos.Community;

public class CommunityMessageDto
{
    public long Id { get; set; }
    public long CommunityId { get; set; }
    public long AuthorId { get; set; }
    public string AuthorName { get; set; } = string.Empty;
    public string Text { get; set; } = string.Empty;
    public DateTimeOffset SentAt { get; set; }
}
