/*
 * Looks up broker contracts through a shared cache and keeps a short most-recent list of contracts
 * in the settings store. Each lookup builds a normalized query, derives a cache key from it and
 * passes cacheManager.GetOrFetchAsync a delegate that calls the broker client only when needed.
 * FindAsync hands symbol-only queries to SearchSymbolAsync, which in turn may fan out into one
 * SearchAsync call per security type. ResolveTickerAsync takes the first symbol-search hit and
 * records it through AddRecentContract.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using CYRINO.Contracts.Requests.Contracts;
using DrabeTia.Exceptions;
using DrabeTia.Mapper.Domain;
using DrabeTia.Validation.Contracts;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class ContractManager : IContractManager
{
    private IBrokerClient brokerClient;
    private ISettingsRepository settingsRepository;
    private ICacheManager cacheManager;
    private Microsoft.Extensions.Logging.ILogger<ContractManager> logger;

    public ContractManager(
        IBrokerClient brokerClient,
        ISettingsRepository settingsRepository,
        ICacheManager cacheManager,
        Microsoft.Extensions.Logging.ILogger<ContractManager> logger)
    {
        this.brokerClient = brokerClient;
        this.settingsRepository = settingsRepository;
        this.cacheManager = cacheManager;
        this.logger = logger;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<ContractDetailsDto>> SearchAsync(
        ContractSearchRequest request, CancellationToken cancellationToken = default)
    {
        request.Validate();
        // A given exchange is trimmed and uppercased, e.g. " nyse " becomes "NYSE"; with none,
        // "STK" defaults to "SMART" and every other type gets an empty string.
        string exchange = !string.IsNullOrWhiteSpace(request.Exchange)
            ? request.Exchange.Trim().ToUpperInvariant()
            : request.SecurityType == "STK" ? "SMART" : string.Empty;

        // Uppercasing symbol and currency lets requests that differ only in case or spacing build
        // the same query, and so the same cache key.
        var query = new ContractDto
        {
            Symbol = request.Symbol.Trim().ToUpperInvariant(),
            SecurityType = request.SecurityType,
            Exchange = exchange,
            Currency = request.Currency?.Trim().ToUpperInvariant() ?? string.Empty,
        };

        // Only non-empty results should persist.
        var results = await this.cacheManager.GetOrFetchAsync<List<ContractDetailsDto>>(
            CacheType.Contracts,
            ContractHelpers.GetSearchCacheKey(query),
            CacheConstants.ContractTtl,
            async ct => (await this.brokerClient.SearchContractsAsync(query, ct))
                .OrderBy(x => x.Contract.Symbol).ThenBy(x => x.Contract.Currency != "USD")
                .ThenBy(x => x.Contract.LastTradeDateOrContractMonth).ThenBy(x => x.Contract.Currency)
                .ToList(),
            cancellationToken,
            x => x.Count > 0);
        // The list is ordered by symbol, then USD before other currencies (false sorts before
        // true), then by expiry text, then currency, so a USD stock listing comes ahead of foreign
        // listings of the same symbol.
        return results.Value;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<ContractDetailsDto>> SearchSymbolAsync(
        string symbol, CancellationToken cancellationToken = default)
    {
        // Brokers without SymbolSearch get a single free-text instrument search with a trimmed
        // symbol instead of the per-type fan-out below.
        if (!this.brokerClient.Capabilities.HasFlag(BrokerCapabilities.SymbolSearch))
        {
            return (await this.cacheManager.GetOrFetchAsync(
                CacheType.Contracts,
                ContractHelpers.GetSymbolSearchCacheKey(symbol, this.brokerClient.Broker),
                CacheConstants.ContractTtl,
                async ct => (await this.brokerClient.SearchInstrumentsAsync(
                    new InstrumentSearchDto { Text = symbol.Trim() }, ct)).ToList(),
                cancellationToken,
                x => x.Count > 0)).Value;
        }
        // Brokers with SymbolSearch share one cache entry keyed under BrokerKind.None. Brokers
        // without it get a per-broker key, because their free-text instrument search can return
        // different rows for the same text.
        return (await this.cacheManager.GetOrFetchAsync(
            CacheType.Contracts,
            ContractHelpers.GetSymbolSearchCacheKey(symbol, BrokerKind.None),
            CacheConstants.ContractTtl,
            async ct =>
            {
                // One SearchAsync runs per entry in SymbolSearchTypes, all concurrently, and each
                // is also cached under its own search key. A failure other than cancellation is
                // logged and turned into an empty list paired with its exception, so one failing
                // type does not discard the others.
                var results = await System.Threading.Tasks.Task.WhenAll(
                    MarketDataConstants.SymbolSearchTypes.Select(async type =>
                    {
                        try
                        {
                            var found = await this.SearchAsync(new ContractSearchRequest
                            {
                                Symbol = symbol,
                                SecurityType = type,
                            }, ct);
                            return (found, Error: (Exception)null);
                        }
                        catch (Exception ex) when (ex is not OperationCanceledException)
                        {
                            LogHelpers.LogCaught(this.logger, ex, LogLevel.Warning, "SearchSymbolAsync");
                            return (found: (IReadOnlyList<ContractDetailsDto>)Array.Empty<ContractDetailsDto>(), Error: ex);
                        }
                    }));
                // The search fails only when every type failed; it rethrows the first type's
                // exception.
                if (results.All(x => x.Error != null))
                {
                    throw results[0].Error;
                }

                // Rows are concatenated in SymbolSearchTypes order, each part keeping the ordering
                // SearchAsync applied.
                return results.SelectMany(x => x.found).ToList();
            },
            cancellationToken,
            x => x.Count > 0)).Value;
    }

    /// <inheritdoc/>
    public async Task<IReadOnlyList<ContractDetailsDto>> FindAsync(
        ContractDto contract, CancellationToken cancellationToken = default)
    {
        // ToFindQuery supplies the normalized query, and an empty symbol is rejected before any
        // broker call.
        var query = ContractHelpers.ToFindQuery(contract);
        if (query.Symbol.Length == 0)
        {
            throw new DrabeTiaBadRequestException(ValidationCodes.ContractValidationCodes.SymbolNeedsToBeInformedForSearch.GetValidationMessage());
        }

        // Symbol-only queries keep search semantics.
        if (query.SecurityType.Length == 0)
        {
            // This goes through the capability check and caching of SearchSymbolAsync rather than
            // the find cache key.
            return await this.SearchSymbolAsync(query.Symbol, cancellationToken);
        }

        // Unlike SearchAsync, these rows keep the broker's order and are cached under the find
        // key.
        var results = await this.cacheManager.GetOrFetchAsync(
            CacheType.Contracts,
            ContractHelpers.GetFindCacheKey(query),
            CacheConstants.ContractTtl,
            async ct => (await this.brokerClient.SearchContractsAsync(query, ct)).ToList(),
            cancellationToken,
            x => x.Count > 0);
        return results.Value;
    }

    /// <inheritdoc/>
    public async Task<ContractDetailsDto> GetDetailsAsync(
        ContractDto contract, CancellationToken cancellationToken = default)
    {
        // Details can only be looked up for a contract that already has an instrument id, so
        // unresolved input is refused up front.
        if (!contract.IsResolved())
        {
            throw new DrabeTiaBadRequestException(ValidationCodes.ContractValidationCodes.NotResolved.GetValidationMessage());
        }

        // This entry uses TradingHoursTtl rather than ContractTtl, and the delegate returns only
        // the row whose instrument id matches; when none matches it yields null, which the
        // not-null predicate rejects.
        return (await this.cacheManager.GetOrFetchAsync(
            CacheType.Contracts,
            ContractHelpers.GetDetailsCacheKey(contract.GetInstrumentId()),
            CacheConstants.TradingHoursTtl,
            async ct =>
            {
                var results = await this.brokerClient.SearchContractsAsync(contract, ct);
                return results.FirstOrDefault(x => x.Contract.GetInstrumentId() == contract.GetInstrumentId());
            },
            cancellationToken,
            x => x is not null)).Value;
    }

    /// <inheritdoc/>
    public async Task<ContractDto> ResolveTickerAsync(
        string ticker, CancellationToken cancellationToken = default)
    {
        // The ticker is normalized before searching, so " aapl " and "AAPL" look up the same
        // symbol.
        var symbol = ticker.Trim().ToUpperInvariant();
        var results = await this.SearchSymbolAsync(symbol, cancellationToken);
        // The first row wins, and with the fan-out that is the first sorted hit of the first
        // security type that returned anything; no rows at all becomes a bad request naming the
        // symbol.
        var contract = results.FirstOrDefault()?.Contract
            ?? throw new DrabeTiaBadRequestException(ValidationCodes.ContractValidationCodes.NoContractFoundForSymbol.GetValidationMessage(symbol));
        this.AddRecentContract(contract);
        return contract;
    }

    /// <inheritdoc/>
    public IReadOnlyList<ContractDto> GetRecentContracts()
    {
        // Stored entities are mapped to DTOs inside the repository read.
        return this.settingsRepository.Read(
            x => x.RecentContracts.ToMappedList<ContractEntity, ContractDto>());
    }

    /// <inheritdoc/>
    public void AddRecentContract(ContractDto contract)
    {
        // MRU List — move the contract to the front.
        var entity = this.settingsRepository.Get();
        // The stored list is mapped to DTOs, PushRecent puts the contract first with a capacity of
        // 10, and the result is mapped back to entities before the whole settings entity is saved.
        entity.RecentContracts = entity.RecentContracts.ToMappedList<ContractEntity, ContractDto>()
            .PushRecent(contract, 10).Select(x => x.ToMapped<ContractDto, ContractEntity>()).ToList();
        this.settingsRepository.Save(entity);
    }

}
