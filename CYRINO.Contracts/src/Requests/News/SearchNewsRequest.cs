using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Requests.News;

/// <summary>
/// Same paging as headline requests: Before pages back, and Limit defaults to 100.
/// </summary>
public class SearchNewsRequest
{
    public string Query { get; set; } = string.Empty;

    /// <summary>The instant to search at or before, making it possible to page back in time.</summary>
    public DateTimeOffset? Before { get; set; }

    /// <summary>
    /// Empty by default rather than null.
    /// </summary>
    public IReadOnlyList<NewsProviderDto> Providers { get; set; } = [];

    /// <summary>The largest number of headlines to return.</summary>
    public int Limit { get; set; } = 100;
}
