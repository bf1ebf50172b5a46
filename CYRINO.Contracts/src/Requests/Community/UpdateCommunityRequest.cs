/*
 * New name, description and optional tag for the community with this CommunityId.
 */
namespace CYRINO.Contracts.Requests.Community;

public class UpdateCommunityRequest
{
    public long CommunityId { get; set; }

    public string Name { get; set; }

    public string Description { get; set; }

    public long? TagId { get; set; }
}
