/*
 * Holds a single flag, IsLtAdmin, about the current community user.
 */
namespace CYRINO.Contracts.Dtos.Community;

public class CommunityMeDto
{
    public bool IsLtAdmin { get; set; }
}
