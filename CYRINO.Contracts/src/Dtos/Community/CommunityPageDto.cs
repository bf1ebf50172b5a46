/*
 * Carries one page of community entries; Payload starts as an empty list and Pagination is
 * optional.
 */
using System.Collections.Generic;

namespace CYRINO.Contracts.Dtos.Community;

public class CommunityPageDto
{
    public List<CommunityDto> Payload { get; set; } = new();
    public CommunityPaginationDto? Pagination { get; set; }
}
