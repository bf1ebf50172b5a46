/*
 * Serves option data for an underlying from the broker API through the option-chain cache, with a
 * time-to-live computed from the current time. Expirations come from the option chain parameters,
 * and past dates are dropped on every call, after the cache read. A chain for one expiry is built
 * from the listed option contracts. It is then paired with a short, best-effort price snapshot of
 * the underlying from the market data manager. Empty results raise bad-request errors naming the
 * symbol.
 */
using DrabeTia.Exceptions;
using DrabeTia.Validation.Domain;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Dtos.Options;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Enums.ValidationCodes;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Options;
using DrabeTia.Validation.Contracts;

namespace CYRINO.Domain.Managers;

/// <inheritdoc cref="IOptionChainManager"/>
public class OptionChainManager(IIbkrApiClient ibkrApiClient, IMarketDataManager marketDataManager, ICacheManager cacheManager, TimeProvider timeProvider, ILogger<OptionChainManager> logger)
    : IOptionChainManager
{
    /// <inheritdoc />
    public async Task<IReadOnlyList<OptionExpirationDto>> GetExpirationsAsync(ContractDto underlying, CancellationToken cancellationToken = default)
    {
        // Contracts without an option chain are rejected.
        if (!ContractHelpers.SupportsOptionChain(underlying))
        {
            throw new DrabeTiaBadRequestException(OptionChainValidationCodes.UnderlyingUnsupported.GetValidationMessage());
        }
        // A contract id of zero or below is rejected before any cache lookup or broker call.
        if (underlying.ConId <= 0)
        {
            throw new DrabeTiaBadRequestException(ContractValidationCodes.ConIdRequired.GetValidationMessage());
        }
        // The cache key comes from the underlying. The fetch reads the chain parameters and
        // selects the expirations for the underlying's symbol.
        var expirations = (await cacheManager.GetOrFetchAsync(CacheType.OptionChains, OptionChainHelpers.GetExpirationsCacheKey(underlying),
                OptionChainHelpers.GetCacheTtl(timeProvider.GetUtcNow()), async ct =>
                {
                    var symbol = underlying.Symbol;
                    var parameters = await ibkrApiClient.GetOptionChainParametersAsync(underlying, ct);
                    return OptionChainHelpers.SelectExpirations(symbol, parameters).ToList();
                },
                cancellationToken, x => x.Count > 0))
            .Value;
        // Filtering after the cache read drops dates that passed while the list sat in the cache.
        var actual = OptionChainHelpers.RemoveExpired(expirations, timeProvider.GetUtcNow());
        // The chain exists, but no listed contract is left to trade.
        if (actual.Count == 0)
        {
            throw new DrabeTiaBadRequestException(OptionChainValidationCodes.NoExpirations.GetValidationMessage(underlying.Symbol));
        }
        return actual;
    }

    /// <inheritdoc />
    public async Task<OptionChainDto> GetChainAsync(GetOptionChainRequest request, CancellationToken cancellationToken = default)
    {
        request.Validate();
        var cached = await cacheManager.GetOrFetchAsync(CacheType.OptionChains, OptionChainHelpers.GetStrikesCacheKey(request),
            OptionChainHelpers.GetCacheTtl(timeProvider.GetUtcNow()), async ct =>
            {
                // Options are searched on SMART in the underlying's currency, narrowed to the
                // requested expiry and trading class. Each result's contract then feeds
                // BuildStrikes.
                var details = await ibkrApiClient.SearchContractsAsync(new ContractDto
                {
                    Symbol = request.Underlying.Symbol,
                    SecurityType = "OPT",
                    Exchange = "SMART",
                    Currency = request.Underlying.Currency,
                    LastTradeDateOrContractMonth = request.Expiry,
                    TradingClass = request.TradingClass,
                }, ct);
                return OptionChainHelpers.BuildStrikes(details.Select(x => x.Contract)).ToList();
            }, cancellationToken, x => x.Count > 0);
        var strikes = cached.Value;
        if (strikes.Count == 0)
        {
            throw new DrabeTiaBadRequestException(OptionChainValidationCodes.NoStrikes.GetValidationMessage(request.Underlying.Symbol, request.Expiry));
        }

        // The underlying's price: a short-lived snapshot before the rows, and only what is already there — the chain is never
        // held back by a market that gives no price at all.
        double? underlyingPrice = null;
        // The timeout source is linked to the caller's token, so either the caller or the timeout
        // ends the quote stream.
        using (var timeout = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken))
        {
            timeout.CancelAfter(MarketDataConstants.UnderlyingPriceTimeout);
            try
            {
                await foreach (var quote in marketDataManager.SubscribeQuotesAsync(request.Underlying, timeout.Token, QuoteExtras.None, "Option chain (underlying price)"))
                {
                    // Each quote overwrites the price, so on a timeout the last display price seen
                    // is kept, or null when no quote came. The loop stops at the first quote that
                    // carries a last trade price.
                    underlyingPrice = quote.GetDisplayPrice();
                    if (quote.Last.HasValue)
                    {
                        break;
                    }
                }
            }
            catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
            {
                logger.LogCaught(ex, LogLevel.Warning);
            }
        }

        return new OptionChainDto
        {
            Underlying = request.Underlying,
            UnderlyingPrice = underlyingPrice,
            Expirations = [.. strikes.Select(x => x.Expiration).Distinct()],
            Strikes = strikes,
        };
    }
}
