/*
 * Carries only a total count, for paging community results.
 */
namespace CYRINO.Contracts.Dtos.Community;

public class CommunityPaginationDto
{
    public int TotalCount { get; set; }
}
