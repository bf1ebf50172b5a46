/*
 * Returns broker executions with their fetch time, choosing between the broker, the cache and an
 * empty result. When the broker is disconnected, it falls back to a stale cached entry, or to an
 * empty list stamped with the current time. When connected, a null or empty account skips the
 * cache and fetches directly. Otherwise the cache manager gets the local fetch function and the
 * executions TTL.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Domain.Managers;

public class ExecutionManager(
    IBrokerClient brokerClient,
    ICacheManager cacheManager,
    TimeProvider timeProvider) : IExecutionManager
{
    private readonly IBrokerClient _brokerClient = brokerClient;
    private readonly ICacheManager _cacheManager = cacheManager;
    private readonly TimeProvider _timeProvider = timeProvider;

    public async Task<CachedDto<IReadOnlyList<ExecutionDto>>> GetExecutionsAsync(
        string account,
        CancellationToken cancellationToken = default)
    {
        // A null or empty account gets no key, so the cache is never read from or written to in
        // that case.
        var cacheKey = string.IsNullOrEmpty(account)
            ? null
            : CacheHelpers.GetAccountKey("executions", account);

        if (!_brokerClient.IsConnected)
        {
            var offline = cacheKey is null
                ? null
                : _cacheManager.GetStale<IReadOnlyList<ExecutionDto>>(
                    CacheType.Executions,
                    cacheKey);
            // Offline with no stale entry, callers get an empty list stamped with the current time
            // instead of null.
            return offline ?? new CachedDto<IReadOnlyList<ExecutionDto>>
            {
                Value = [],
                FetchedAt = _timeProvider.GetUtcNow()
            };
        }

        if (cacheKey is null)
        {
            return new CachedDto<IReadOnlyList<ExecutionDto>>
            {
                Value = await FetchExecutionsAsync(cancellationToken),
                FetchedAt = _timeProvider.GetUtcNow()
            };
        }

        return await _cacheManager.GetOrFetchAsync(
            CacheType.Executions,
            cacheKey,
            CacheConstants.ExecutionsTtl,
            FetchExecutionsAsync,
            cancellationToken);

        async Task<IReadOnlyList<ExecutionDto>> FetchExecutionsAsync(CancellationToken ct)
        {
            var items = await _brokerClient.GetExecutionsAsync(ct);
            // An empty account keeps every execution, and results are ordered newest first by
            // Time.
            return items
                .Where(x => string.IsNullOrEmpty(account) || x.Account == account)
                .OrderByDescending(x => x.Time)
                .ToList();
        }
    }
}
