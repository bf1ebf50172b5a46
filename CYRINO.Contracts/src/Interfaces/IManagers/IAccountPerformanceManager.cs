using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Dtos.Flex;

namespace CYRINO.Contracts.Interfaces.IManagers;

/// <summary>
/// Per-account daily performance series derived from the cached account summaries,
/// plus the cash-flow log imported from broker history.
/// </summary>
public interface IAccountPerformanceManager
{
    /// <summary>Fires when an account's history or cash-flow log changed - handlers read the state back via <see cref="GetHistory(string)"/>/<see cref="GetCashMovements(string)"/>.</summary>
    event Action<string> HistoryChanged;

    /// <summary>
    /// Records today's snapshot for every account with a fresh cached summary.
    /// </summary>
    Task RecordAsync(CancellationToken stoppingToken);

    /// <summary>The account's snapshot series, oldest-first (empty when none).</summary>
    IReadOnlyList<AccountDaySnapshotDto> GetHistory(string account);

    /// <summary>Every cash movement logged for the account, oldest-first - empty when none.</summary>
    IReadOnlyList<CashMovementDto> GetCashMovements(string account);

    /// <summary>Imports Flex NAV history, cash flows and transfers. Returns the number of dates inserted/updated.</summary>
    int ImportFlexHistory(IReadOnlyList<FlexNavDto> nav, IReadOnlyList<FlexCashFlowDto> cashFlows, IReadOnlyList<FlexCashFlowDto> transfers);

    /// <summary>Imports broker account history. Returns the number of dates inserted/updated.</summary>
    int ImportBrokerHistory(AccountHistoryDto history);

    /// <summary>Today's trading date.</summary>
    DateOnly GetToday();
}
