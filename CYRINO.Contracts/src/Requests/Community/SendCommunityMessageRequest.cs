/*
 * Text of one message for the community with this CommunityId.
 */
namespace CYRINO.Contracts.Requests.Community;

public class SendCommunityMessageRequest
{
    public long CommunityId { get; set; }

    public string Text { get; set; }
}
