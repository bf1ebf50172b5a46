using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>
/// Broker-agnostic quote surface (top-of-book tapes + extras), pooled under
/// its own <see cref="QuoteFeedKey"/>.
/// </summary>
public interface IQuoteClient
{
    /// <summary>
    /// Stable identity of the quote feed this client supplies.
    /// </summary>
    string QuoteFeedKey { get; }

    /// <summary>
    /// Generic quote stream - one <see cref="MarketDataTickDto"/> per changed tape.
    /// <paramref name="extras"/> selects which optional tapes are requested.
    /// </summary>
    IAsyncEnumerable<MarketDataTickDto> SubscribeMarketDataAsync(ContractDto contract, CancellationToken cancellationToken = default, QuoteExtras extras = QuoteExtras.None);

    /// <summary>
    /// One-shot quote snapshot.
    /// </summary>
    Task<IReadOnlyList<MarketDataTickDto>> GetMarketDataSnapshotAsync(ContractDto contract, CancellationToken cancellationToken = default);
}
