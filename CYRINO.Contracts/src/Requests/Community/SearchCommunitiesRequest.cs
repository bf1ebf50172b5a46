/*
 * Search text and an optional tag id, starting at page 1 with 20 items per page by default.
 */
namespace CYRINO.Contracts.Requests.Community;

public class SearchCommunitiesRequest
{
    public string Search { get; set; }

    public long? TagId { get; set; }

    public int CurrentPage { get; set; } = 1;

    public int PageSize { get; set; } = 20;
}
