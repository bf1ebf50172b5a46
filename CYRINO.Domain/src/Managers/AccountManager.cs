/*
 * Exposes per-account broker data: a summary stream folded from tagged rows and cached under an
 * account key, a snapshot reader over that same key, a history query gated on connection and
 * capability, and a PnL stream whose values each pass through a cleaning helper.
 */
using System.Runtime.CompilerServices;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Cache;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;

namespace CYRINO.Domain.Managers;

public class AccountManager(IBrokerClient brokerClient, ISnapshotCacheManager snapshotCacheManager) : IAccountManager
{
    // Enumerates the broker's account summary stream, filters it to the rows for the given account,
    // folds them into an AccountSummaryDto, and seeds the cache. The cache entry is flushed when
    // the subscription ends.
    public async IAsyncEnumerable<AccountSummaryDto> SubscribeSummaryAsync(string account, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        // Keyed by tag, so a later row for a tag replaces the earlier one and each summary holds
        // the latest value of every tag seen so far.
        var values = new Dictionary<string, AccountValueDto>();
        var key = CacheHelpers.GetAccountKey("summary", account);

        try
        {
            await foreach (var rows in brokerClient.SubscribeAccountSummaryAsync(cancellationToken))
            {
                var matched = false;
                foreach (var row in rows)
                {
                    if (row.Account != account) continue;

                    values[row.Tag] = row;
                    matched = true;
                }

                // A batch with no row for this account yields nothing and leaves the cache
                // untouched.
                if (!matched) continue;

                var summary = AccountHelpers.BuildSummary(account, values.Values, DateTimeOffset.Now);
                snapshotCacheManager.Save(CacheType.Snapshots, key, summary);
                yield return summary;
            }
        }
        finally
        {
            // Runs however enumeration ends: completion, cancellation, an exception, or the
            // consumer disposing the enumerator early.
            snapshotCacheManager.Flush(CacheType.Snapshots, key);
        }
    }

    public async Task<AccountHistoryDto?> GetAccountHistoryAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default)
    {
        // Returns null without calling the broker when it is disconnected or lacks the history
        // capability, so callers must handle null.
        if (!brokerClient.IsConnected || !brokerClient.Capabilities.HasFlag(BrokerCapabilities.AccountHistory)) return null;
        return await brokerClient.GetAccountHistoryAsync(from, to, cancellationToken);
    }

    /// <summary>
    /// Uses the same key as SubscribeSummaryAsync, so it reads what that subscription last saved.
    /// </summary>
    public CachedDto<AccountSummaryDto?> GetSummarySnapshot(string account)
        => snapshotCacheManager.GetStale<AccountSummaryDto>(CacheType.Snapshots, CacheHelpers.GetAccountKey("summary", account));

    public async IAsyncEnumerable<AccountPnlDto> SubscribePnlAsync(string account, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        await foreach (var pnl in brokerClient.SubscribeAccountPnlAsync(account, cancellationToken))
            yield return new AccountPnlDto
            {
                DailyPnl = IbValueHelpers.Clean(pnl.DailyPnl),
                UnrealizedPnl = IbValueHelpers.Clean(pnl.UnrealizedPnl),
                RealizedPnl = IbValueHelpers.Clean(pnl.RealizedPnl)
            };
    }
}
