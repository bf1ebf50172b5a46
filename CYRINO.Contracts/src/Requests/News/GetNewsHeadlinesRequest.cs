using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Requests.News;

/// <summary>
/// Contract has no default. Providers defaults to an empty list, and a null Before starts from the
/// latest page.
/// </summary>
public class GetNewsHeadlinesRequest
{
    /// <summary>The instrument to get headlines about.</summary>
    public ContractDto Contract { get; set; }

    /// <summary>The instant to fetch headlines at or before, making it possible to page back in time.</summary>
    public DateTimeOffset? Before { get; set; }

    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    public IReadOnlyList<NewsProviderDto> Providers { get; set; } = [];

    /// <summary>The largest number of headlines to return.</summary>
    public int Limit { get; set; } = 100;
}
