using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketDepth;

namespace CYRINO.Contracts.Interfaces.IApiClients;

/// <summary>Broker-agnostic market depth (order book) surface.</summary>
public interface IDepthClient
{
    /// <summary>Streams order book updates for <paramref name="contract"/>, up to <paramref name="rows"/> levels per side.</summary>
    IAsyncEnumerable<MarketDepthUpdateDto> SubscribeMarketDepthAsync(ContractDto contract, int rows, bool isSmartDepth, CancellationToken cancellationToken = default);
}
