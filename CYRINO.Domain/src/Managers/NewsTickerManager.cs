/*
 * Resolves a ticker to a stock contract. The ticker is converted first, then
 * NewsHelpers.ResolveTickerAsync handles the lookup, given a dictionary of lookup tasks shared by
 * every call and the current time. When a fresh contract search is needed, it runs behind a gate
 * that lets at most four searches run at once.
 */
using System.Collections.Concurrent;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.News;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Contracts;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <inheritdoc cref="INewsTickerManager"/>
public class NewsTickerManager(IContractManager contractManager, IBrokerClient brokerClient, TimeProvider timeProvider, ILogger<NewsTickerManager> logger) : INewsTickerManager
{
    private readonly ConcurrentDictionary<string, Task<NewsTickerLookupDto>> _lookups = new(StringComparer.Ordinal);
    private readonly SemaphoreSlim _gate = new(4);

    /// <inheritdoc />
    public Task<ContractDto?> ResolveAsync(string ticker, CancellationToken cancellationToken = default)
    {
        var ibTicker = NewsHelpers.ToIbTicker(ticker);
        // A ticker that can't be converted yields null at once, with no search.
        if (ibTicker == null)
        {
            return Task.FromResult<ContractDto?>(null);
        }
        return NewsHelpers.ResolveTickerAsync(_lookups, ibTicker, timeProvider.GetUtcNow(), async x =>
        {
            await _gate.WaitAsync();
            try
            {
                // The search uses CancellationToken.None, and the gate wait takes no token, so the
                // caller's token reaches only ResolveTickerAsync.
                var contract = await contractManager.SearchAsync(new ContractSearchRequest { Symbol = x, SecurityType = "STK", Currency = "USD" }, CancellationToken.None);
                return NewsHelpers.ToTickerLookup(contract, true, timeProvider.GetUtcNow());
            }
            catch (Exception ex)
            {
                logger.LogCaught(ex, LogLevel.Debug);
                // A failed search still produces a lookup, with no contract and the broker's
                // connection state passed where a success passes true.
                return NewsHelpers.ToTickerLookup(null, brokerClient.IsConnected, timeProvider.GetUtcNow());
            }
            finally
            {
                _gate.Release();
            }
        }, cancellationToken);
    }
}
