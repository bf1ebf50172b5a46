/*
 * Asks for a stream of headlines about one contract from the listed news providers.
 */
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;

namespace CYRINO.Contracts.Requests.News;

public class SubscribeNewsRequest
{
    /// <summary>The instrument to stream headlines about.</summary>
    public ContractDto Contract { get; set; }

    /// <summary>
    /// Starts as an empty list rather than null, while Contract has no initializer and stays null
    /// until set.
    /// </summary>
    public IReadOnlyList<NewsProviderDto> Providers { get; set; } = [];
}
