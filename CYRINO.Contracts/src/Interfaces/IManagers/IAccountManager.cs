using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Cache;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Account state on the manager layer - subscriptions, cached snapshots and history.
/// </summary>
public interface IAccountManager
{
    /// <summary>
    /// Account-summary stream for <paramref name="account"/>; <paramref name="cancellationToken"/>
    /// cancels only this caller's subscription.
    /// </summary>
    IAsyncEnumerable<AccountSummaryDto> SubscribeSummaryAsync(string account, CancellationToken cancellationToken = default);

    /// <summary>Cached summary for <paramref name="account"/>.</summary>
    CachedDto<AccountSummaryDto> GetSummarySnapshot(string account);

    /// <summary>Daily P&amp;L stream for <paramref name="account"/>: one <see cref="AccountPnlDto"/> per broker update; <paramref name="cancellationToken"/> cancels only this caller's subscription.</summary>
    IAsyncEnumerable<AccountPnlDto> SubscribePnlAsync(string account, CancellationToken cancellationToken = default);

    /// <summary>
    /// One-shot broker-history fetch for the [from, to] range.
    /// </summary>
    Task<AccountHistoryDto> GetAccountHistoryAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default);
}
