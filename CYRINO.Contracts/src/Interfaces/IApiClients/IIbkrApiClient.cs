using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// IBKR API client: the <see cref="IBrokerClient"/> surface plus IBKR-only market data type,
/// option chains, news and Wall Street Horizon calendar data.
/// </summary>
public interface IIbkrApiClient : IBrokerClient, IBrokerSession, IInstrumentClient, IQuoteClient, IDepthClient, IHistoryClient, IAccountClient, ITradingClient
{
    /// <summary>The client id used for order placement, when one is assigned.</summary>
    int? OrderClientId { get; }

    /// <summary>Historical data requests currently in flight.</summary>
    int PendingHistoricalRequests { get; }

    /// <summary>Historical data requests issued recently (pacing window).</summary>
    int RecentHistoricalRequests { get; }

    /// <summary>
    /// Chooses the kind of market data (live, delayed and so on) the following data requests ask
    /// for.
    /// </summary>
    void SetMarketDataType(MarketDataType marketDataType);

    /// <summary>
    /// The market data type last set, or null while none has been set.
    /// </summary>
    MarketDataType? MarketDataType { get; }

    /// <summary>
    /// Option chain parameters of the underlying.
    /// </summary>
    Task<IReadOnlyList<OptionChainParametersDto>> GetOptionChainParametersAsync(ContractDto underlying, CancellationToken cancellationToken = default);

    /// <summary>
    /// The news providers available to the session; their codes feed the news calls below.
    /// </summary>
    Task<IReadOnlyList<NewsProviderDto>> GetNewsProvidersAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// One page of past headlines of the contract from the given providers; before pages back to
    /// older items.
    /// </summary>
    Task<NewsHeadlinesPageDto> GetHistoricalNewsAsync(int contractId, IReadOnlyList<string> providerCodes, int maxResults, DateTimeOffset? before = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The full text of one article, addressed by provider code and article id as taken from a
    /// headline.
    /// </summary>
    Task<NewsArticleDto> GetNewsArticleAsync(string providerCode, string articleId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Live headlines of the contract, from all providers when providerCodes is null.
    /// </summary>
    IAsyncEnumerable<NewsHeadlineDto> SubscribeNewsAsync(ContractDto contract, IReadOnlyList<string>? providerCodes = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The broad-tape news contracts of one provider, which can be passed to SubscribeNewsAsync.
    /// </summary>
    Task<IReadOnlyList<ContractDto>> GetBroadTapeContractsAsync(string providerCode, CancellationToken cancellationToken = default);

    /// <summary>The Wall Street Horizon metadata as raw JSON.</summary>
    Task<string> GetWshMetaDataAsync(CancellationToken cancellationToken = default);

    /// <summary>Wall Street Horizon event data for <paramref name="query"/> as raw JSON.</summary>
    Task<string> GetWshEventDataAsync(WshEventQueryDto query, CancellationToken cancellationToken = default);
}
