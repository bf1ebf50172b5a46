/*
 * One community: ids are 64-bit, Description and Tag may be null, and three booleans mark its
 * pinned, membership and admin state.
 */
namespace CYRINO.Contracts.Dtos.Community;

public class CommunityDto
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public CommunityTagDto? Tag { get; set; }
    public int MemberCount { get; set; }
    public bool IsPinned { get; set; }
    public bool IsMember { get; set; }
    public bool IsAdmin { get; set; }
    public long OwnerId { get; set; }
    public string OwnerName { get; set; } = string.Empty;
    public DateTimeOffset CreatedAt { get; set; }
}
