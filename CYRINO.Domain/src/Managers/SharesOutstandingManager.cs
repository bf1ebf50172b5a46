using DrabeTia.Exceptions;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Fundamentals;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Resolve and cache common shares outstanding (market-cap input) using the SEC filing numbers.
/// </summary>
/// <param name="secApiClient">The SEC API client.</param>
/// <param name="repository">The shares-outstanding cache repository.</param>
/// <param name="messageLogManager">The message log manager.</param>
/// <param name="timeProvider">The system time provider.</param>
/// <param name="logger">The logger.</param>
/// <seealso cref="ISharesOutstandingManager" />
public class SharesOutstandingManager(
    ISecApiClient secApiClient,
    ISharesOutstandingRepository repository,
    IMessageLogManager messageLogManager,
    TimeProvider timeProvider,
    ILogger<SharesOutstandingManager> logger) : ISharesOutstandingManager
{
    #region Fields
    private readonly Lock _lock = new();
    /// <summary>
    /// One shared task per ticker, so concurrent callers for the same symbol await a single SEC
    /// lookup; keys compare case-insensitively.
    /// </summary>
    private readonly Dictionary<string, Task<long?>> _inFlight = new(StringComparer.OrdinalIgnoreCase);
    private Task<IReadOnlyDictionary<string, int>>? _ciks;
    /// <summary>
    /// While now is before this time, no new lookups start; MinValue means no back-off is active.
    /// </summary>
    private DateTimeOffset _retryAfter = DateTimeOffset.MinValue;
    #endregion

    #region Methods
    /// <inheritdoc />
    public async Task<long?> GetSharesOutstandingAsync(ContractDto contract, CancellationToken cancellationToken = default)
    {
        if (!MarketCapHelpers.IsEligible(contract))
        {
            return null;
        }

        string ticker = MarketCapHelpers.GetSecTicker(contract.Symbol);
        SharesOutstandingEntity? cached = repository.Get(ticker);
        DateTimeOffset now = timeProvider.GetUtcNow();

        // A fresh cached row can hold null Shares (a saved not-found), which is returned as null
        // without refetching.
        if (cached is not null && MarketCapHelpers.IsFresh(cached, now))
        {
            return cached.Shares;
        }

        Task<long?> task;

        using (_lock.EnterScope())
        {
            // During back-off the stale cached value, or null, is returned instead of starting a
            // fetch.
            if (now < _retryAfter)
            {
                return cached?.Shares;
            }

            // The in-flight entry is removed by LookUpAsync's finally, so a later call after
            // completion starts a new lookup only if the cache is not fresh.
            if (!_inFlight.TryGetValue(ticker, out task!))
            {
                // Keep the long-running SEC fetch off the caller's main-thread dispatcher.
                task = Task.Run(() => LookUpAsync(ticker, cached));
                _inFlight[ticker] = task;
            }
        }

        // Cancellation stops only this caller's wait; the shared lookup keeps running for other
        // callers and still saves its result.
        return await task.WaitAsync(cancellationToken);
    }

    /// <summary>
    /// Look up the ticker's CIK (map cached in memory), find shares outstanding,
    /// cache the result (found or not found), and return it.
    /// </summary>
    /// <param name="ticker">The SEC ticker.</param>
    /// <param name="cached">The stale cached value, if any (returned if the lookup fails).</param>
    /// <returns>The shares outstanding, or <see langword="null" /> if unavailable.</returns>
    private async Task<long?> LookUpAsync(string ticker, SharesOutstandingEntity? cached)
    {
        try
        {
            IReadOnlyDictionary<string, int> ciks = await GetCiksAsync();
            DateOnly today = DateOnly.FromDateTime(timeProvider.GetUtcNow().UtcDateTime);
            SharesOutstandingDto? result = null;

            if (ciks.TryGetValue(ticker, out int cik))
            {
                IReadOnlyList<SecFactDto> data = await secApiClient.GetSharesOutstandingFactsAsync(cik);
                // A null fact list from the client is treated as empty rather than failing the
                // pick.
                result = MarketCapHelpers.PickSharesOutstanding(data ?? [], today);

                if (result is null)
                {
                    // Fall back to the full company-facts document (foreign private issuers, unusual tags, or point-in-time fallback).
                    data = await secApiClient.GetCompanyShareFactsAsync(cik);

                    result = MarketCapHelpers.PickSharesOutstanding(data ?? [], today)
                        ?? MarketCapHelpers.PickWeightedAverageShares(data ?? [], today);
                }

                if (result is null)
                {
                    // Latest cover-page EntityCommonStockSharesOutstanding across all filings.
                    data = await secApiClient.GetLatestFilingShareFactsAsync(cik);
                    result = MarketCapHelpers.PickFilingShares(data ?? [], ticker, today);
                }
            }

            // Save either way: a found value, or NOT_FOUND, so CIK misses, empty or sentinel-only facts are
            // rechecked only after the not-found TTL rather than on every contract load.
            repository.Save(ticker, new SharesOutstandingEntity
            {
                Shares = result?.Shares,
                AsOf = result?.AsOf,
                FetchedAt = timeProvider.GetUtcNow(),
                LookupVersion = 1
            });

            return result?.Shares;
        }
        catch (Exception ex)
        {
            logger.LogCaught(ex, LogLevel.Debug);

            bool notify = false;
            using (_lock.EnterScope())
            {
                DateTimeOffset current = timeProvider.GetUtcNow();
                // Only the first failure in a back-off window extends it and raises the user
                // warning, so a burst of failing tickers produces one message.
                if (current >= _retryAfter)
                {
                    _retryAfter = current + SecConstants.FailureBackoff;
                    notify = true;
                }
            }

            if (notify)
            {
                messageLogManager.Add(MessageSeverity.Warning, "SEC", $"Shares outstanding for market cap unavailable ({ticker}): {ex.Message}", ex);
            }

            // On failure the stale cached value is returned and nothing is saved, so the next call
            // after back-off retries.
            return cached?.Shares;
        }
        finally
        {
            using (_lock.EnterScope())
            {
                // Runs after success or failure, so a failed ticker never stays pinned in the
                // in-flight map.
                _inFlight.Remove(ticker);
            }
        }
    }

    /// <summary>
    /// Get the Ticker-to-CIK map once per client (memoised for the client life), retried after a failure.
    /// </summary>
    /// <returns>The Ticker-to-CIK map.</returns>
    private Task<IReadOnlyDictionary<string, int>> GetCiksAsync()
    {
        using (_lock.EnterScope())
        {
            // A faulted/cancelled Ticker fetch would otherwise stay pinned, so retry it.
            if (_ciks is null || _ciks.IsFaulted || _ciks.IsCanceled)
            {
                // The task is shared, so concurrent lookups await one ticker-map download.
                _ciks = secApiClient.GetTickerCiksAsync();
            }

            return _ciks;
        }
    }
    #endregion
}
