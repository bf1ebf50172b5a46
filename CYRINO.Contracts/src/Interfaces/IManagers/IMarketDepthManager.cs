using CYRINO.Contracts.Dtos.MarketDepth;
using CYRINO.Contracts.Requests.MarketDepth;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Order-book depth, capped by MaxSubscriptions.
/// </summary>
public interface IMarketDepthManager
{
    /// <summary>Live depth subscriptions still held open — at most <see cref="MaxSubscriptions"/>.</summary>
    int ActiveSubscriptions { get; }

    /// <summary>One stream per gateway session — the cap, and the whole ladder band beside it, both LTRD G10's.</summary>
    int MaxSubscriptions { get; }

    /// <summary>Streams order books for the request's contract and rows until the caller goes away.</summary>
    IAsyncEnumerable<OrderBookDto> SubscribeOrderBookAsync(SubscribeOrderBookRequest request, CancellationToken cancellationToken = default);
}
