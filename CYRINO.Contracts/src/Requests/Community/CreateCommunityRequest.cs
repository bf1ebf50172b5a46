/*
 * Name, description and an optional tag id for a new community.
 */
namespace CYRINO.Contracts.Requests.Community;

public class CreateCommunityRequest
{
    public string Name { get; set; }

    public string Description { get; set; }

    public long? TagId { get; set; }
}
