using CYRINO.Contracts.Dtos.Account;

namespace CYRINO.Contracts.Interfaces.IApiClients;

// Broker account reads: the IB account summary, live PnL, and the realized-PnL history. All
// three go through LT.Api (which owns the broker); the summary and the PnL stream, the history
// answers once. Reads need the configured account or group (see BrokerAccountOptions).

public interface IAccountClient
{
    // One yield per push: every account value the summary has right now (base currency first,
    // then each currency), until cancelled.
    IAsyncEnumerable<IReadOnlyList<AccountValueDto>> SubscribeAccountSummaryAsync(CancellationToken cancellationToken = default);

    // Live PnL for the account, re-pushed by the broker as it changes, until cancelled. LT.Api
    // keeps one upstream per account no matter how many tabs subscribe.
    IAsyncEnumerable<AccountPnlDto> SubscribeAccountPnlAsync(string account, CancellationToken cancellationToken = default);

    // The fills of the range, with the PnL IB reports per close. Throws
    // BrokerOperationException with BrokerOperationOutcome.Timeout when the broker produced
    // nothing within the callers' await budget (IB only: the account database takes a while to
    // load).
    Task<AccountHistoryDto> GetAccountHistoryAsync(DateTimeOffset from, DateTimeOffset to, CancellationToken cancellationToken = default);
}
