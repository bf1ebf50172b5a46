/*
 * Keeps a per-account history of daily performance snapshots and cash movements. Histories are
 * loaded from the repository on first use, cached in memory, and changed in place. Changes come
 * from imported Flex and broker history and from live summary and PnL streams. Connection status
 * drives a session: connecting starts one stream task per account under a shared cancellation
 * token, and disconnecting cancels them. Changed accounts are saved on a timer and on shutdown.
 * All cached state is guarded by one lock, and HistoryChanged is raised after the lock is
 * released.
 */
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.AccountPerformance;
using CYRINO.Contracts.Dtos.Connection;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using DrabeTia.Mapper.Domain;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

/// <summary>
/// Implementation of <see cref="IAccountPerformanceManager"/>.
/// </summary>
public class AccountPerformanceManager : IAccountPerformanceManager
{
    private readonly IConnectionManager _connectionManager;
    private readonly IAccountManager _accountManager;
    private readonly IAccountHistoryRepository _repository;
    private readonly IMessageLogManager _messageLogManager;
    private readonly TimeProvider _timeProvider;
    /// <summary>
    /// Every "today" goes through this zone, so a trading day begins and ends by this zone's clock
    /// rather than by UTC.
    /// </summary>
    private readonly TimeZoneInfo _tradingDayZone = AccountPerformanceHelpers.GetTradingDayTimeZone();

    private readonly Lock _lock = new();
    /// <summary>
    /// Each entry is loaded once by GetHistoryEntity and then changed in place, so it may only be
    /// read or written while holding _lock.
    /// </summary>
    private readonly Dictionary<string, AccountHistoryEntity> _histories = [];
    // Protected by _lock
    private readonly Dictionary<string, AccountSummaryDto> _latestSummaries = [];
    /// <summary>
    /// Holds accounts changed since the last Save. Because it is a set, many updates between saves
    /// still lead to one write per account.
    /// </summary>
    private readonly HashSet<string> _dirty = [];
    /// <summary>
    /// Null while disconnected. Its token goes to every task started for the session, so cancelling
    /// it stops all of them at once.
    /// </summary>
    private CancellationTokenSource? _session;
    /// <summary>
    /// Compared with incoming status accounts, so a repeated Connected notice for the same accounts
    /// does not restart the streams.
    /// </summary>
    private IReadOnlyList<string> _sessionAccounts = [];
    private readonly ILogger<AccountPerformanceManager> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="AccountPerformanceManager"/> class.
    /// </summary>
    public AccountPerformanceManager(
        IConnectionManager connectionManager,
        IAccountManager accountManager,
        IAccountHistoryRepository repository,
        IMessageLogManager messageLogManager,
        TimeProvider timeProvider,
        ILogger<AccountPerformanceManager> logger)
    {
        _logger = logger;
        _connectionManager = connectionManager;
        _accountManager = accountManager;
        _repository = repository;
        _messageLogManager = messageLogManager;
        _timeProvider = timeProvider;
    }

    /// <inheritdoc />
    public event Action<string>? HistoryChanged;

    /// <inheritdoc />
    public async Task RecordAsync(CancellationToken stoppingToken)
    {
        // Subscribing before reading the current status means no change between the two steps is
        // missed. A duplicate Connected notice is absorbed by the account comparison in
        // OnStatusChanged.
        _connectionManager.StatusChanged += OnStatusChanged;
        try
        {
            OnStatusChanged(_connectionManager.Status);
            while (true)
            {
                // The delay runs on the injected TimeProvider, so a substituted provider sets the
                // save cadence. Cancellation throws here and ends the loop.
                await Task.Delay(AccountPerformanceConstants.SaveInterval, _timeProvider, stoppingToken);
                Save();
            }
        }
        catch (OperationCanceledException ex) when (stoppingToken.IsCancellationRequested)
        {
            _logger.LogCancelled(ex);
            // SFPP_STOP: normal shutdown.
        }
        finally
        {
            // Teardown order matters: unsubscribing first stops new sessions from starting, then
            // the streams are cancelled, and any histories still dirty are flushed. This also runs
            // when the loop fails with another exception.
            _connectionManager.StatusChanged -= OnStatusChanged;
            StopSession();
            Save();
        }
    }

    /// <inheritdoc />
    public IReadOnlyList<AccountDaySnapshotDto> GetHistory(string account)
    {
        // Mapping happens inside the lock so the list is not read while a stream update is
        // changing it. The first call for an account may load it from the repository.
        using (_lock.EnterScope())
            return GetHistoryEntity(account).Days.ToMappedList<AccountDaySnapshotEntity, AccountDaySnapshotDto>();
    }

    /// <inheritdoc />
    public IReadOnlyList<CashMovementDto> GetCashMovements(string account)
    {
        using (_lock.EnterScope())
            return GetHistoryEntity(account).CashMovements.ToMappedList<CashMovementEntity, CashMovementDto>();
    }

    /// <inheritdoc />
    public int ImportFlexHistory(
        IReadOnlyList<FlexNavDto> nav,
        IReadOnlyList<FlexCashFlowDto> cashFlows,
        IReadOnlyList<FlexCashFlowDto> transfers)
    {
        // Reading the clock once gives every account in this import the same trading date and
        // timestamp.
        var now = _timeProvider.GetUtcNow();
        var today = AccountPerformanceHelpers.GetTradingDate(now, _tradingDayZone);
        List<string> changedAccounts = [];
        var changedDays = 0;

        using (_lock.EnterScope())
        {
            // Takes the union of accounts from all three inputs, skips empty names, and merges
            // each account once. For example, nav for A plus transfers for A and B gives A, then
            // B.
            foreach (var account in nav.Select(x => x.Account)
                         .Concat(cashFlows.Select(x => x.Account))
                         .Concat(transfers.Select(x => x.Account))
                         .Where(x => x.Length > 0)
                         .Distinct())
            {
                var history = GetHistoryEntity(account);
                var days = AccountPerformanceHelpers.MergeFlexDays(
                    history.Days,
                    nav.Where(x => x.Account == account),
                    cashFlows.Where(x => x.Account == account),
                    transfers.Where(x => x.Account == account),
                    today,
                    now,
                    AccountDaySource.Flex);
                var movements = AccountPerformanceHelpers.MergeCashMovements(
                    history.CashMovements,
                    cashFlows.Where(x => x.Account == account),
                    transfers.Where(x => x.Account == account));

                // Accounts with nothing changed are neither marked dirty nor reported.
                if (days + movements == 0)
                {
                    continue;
                }

                changedDays += days + movements;
                changedAccounts.Add(account);
                _dirty.Add(account);
            }
        }

        // Saving and raising events happen after the lock is released, so handlers do not run
        // while holding it.
        Save();

        foreach (var account in changedAccounts)
        {
            HistoryChanged?.Invoke(account);
        }

        // The result is the sum of changed days and changed movements, so 3 days plus 2 movements
        // gives 5.
        return changedDays;
    }

    /// <inheritdoc />
    public int ImportBrokerHistory(AccountHistoryDto history)
    {
        if (history.Account.Length == 0)
        {
            return 0;
        }

        var now = _timeProvider.GetUtcNow();
        var today = AccountPerformanceHelpers.GetTradingDate(now, _tradingDayZone);
        // Converts the broker DTO into nav and cash-flow rows outside the lock, since this only
        // reads the DTO. The same cash flows feed both the day merge and the movement merge, and
        // no transfers are passed.
        var (nav, cashFlows) = AccountPerformanceHelpers.ToBrokerDays(history, _tradingDayZone);
        int changes;
        using (_lock.EnterScope())
        {
            var data = GetHistoryEntity(history.Account);
            changes = AccountPerformanceHelpers.MergeFlexDays(
                    data.Days,
                    nav,
                    cashFlows,
                    [],
                    today,
                    now,
                    AccountDaySource.Broker)
                + AccountPerformanceHelpers.MergeCashMovements(
                    data.CashMovements,
                    cashFlows,
                    []);
            if (changes > 0)
            {
                _dirty.Add(history.Account);
            }
        }

        // With no changes there is nothing to save or report.
        if (changes == 0)
        {
            return 0;
        }

        Save();
        HistoryChanged?.Invoke(history.Account);
        return changes;
    }

    /// <summary>
    /// Fire-and-forget task per account. It catches every exception it meets, so nothing escapes
    /// into an unobserved task. Failures other than cancellation go to the message log as warnings.
    /// </summary>
    private async Task ImportBrokerHistoryAsync(string account, CancellationToken cancellationToken)
    {
        var to = _timeProvider.GetUtcNow();
        DateTimeOffset from;
        using (_lock.EnterScope())
        {
            // The start is derived under the lock from the days already held and the lookback
            // constant. The end is the current instant.
            from = AccountPerformanceHelpers.GetBrokerHistoryStart(
                GetHistoryEntity(account).Days,
                to,
                _tradingDayZone,
                AccountConstants.BrokerHistoryLookback);
        }

        try
        {
            var history = await _accountManager.GetAccountHistoryAsync(from, to, cancellationToken);
            // A null result is treated as no history available, and nothing is imported.
            if (history is null)
            {
                return;
            }

            var changes = ImportBrokerHistory(history);
            _logger.LogInformation(
                "Broker account history read from {From:yyyy-MM-dd}: {Changed} days and movements changed",
                from,
                changes);
        }
        catch (OperationCanceledException ex)
        {
            // Any cancellation here is treated as the session stopping, whichever token caused it.
            _logger.LogCancelled(ex);
            // SFPP_STOP: session stopped.
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            _messageLogManager.Add(
                MessageSeverity.Warning,
                "Account",
                $"Account history from the broker unavailable: {ex.Message}",
                ex);
        }
    }

    /// <summary>
    /// Today's date in the trading-day timezone.
    /// </summary>
    public DateOnly GetToday() => AccountPerformanceHelpers.GetTradingDate(_timeProvider.GetUtcNow(), _tradingDayZone);

    /// <summary>
    /// Any state other than Connected stops the session and flushes. Connected either keeps the
    /// running session or replaces it.
    /// </summary>
    private void OnStatusChanged(ConnectionStatusDto status)
    {
        if (status.State != ConnectionState.Connected)
        {
            StopSession();
            Save();
            return;
        }

        CancellationToken token;
        IReadOnlyList<string> accounts;
        using (_lock.EnterScope())
        {
            // The comparison depends on order: accounts [A, B] followed by [B, A] cancels the old
            // session and starts a new one.
            if (_session is not null && _sessionAccounts.SequenceEqual(status.Accounts))
            {
                return;
            }

            // SFPP_EXEMPT: O(1) swap of the CTS; Dispose is not needed because nothing awaits it.
            _session?.Cancel();
            _session = new CancellationTokenSource();
            // Copies the accounts, so later changes to the status list cannot affect the next
            // comparison.
            _sessionAccounts = [.. status.Accounts];
            token = _session.Token;
            accounts = _sessionAccounts;
        }

        // Tasks start outside the lock, and their handles are discarded. Each task handles its own
        // exceptions.
        foreach (var account in accounts)
        {
            _ = RecordSummaryAsync(account, token);
            _ = RecordPnlAsync(account, token);
        }

        // Broker history is fetched only when the connection reports the AccountHistory
        // capability.
        if (_connectionManager.Capabilities.HasFlag(BrokerCapabilities.AccountHistory))
        {
            foreach (var account in accounts)
            {
                _ = ImportBrokerHistoryAsync(account, token);
            }
        }
    }

    /// <summary>
    /// Clearing cached summaries keeps stale values from seeding days in the next session.
    /// </summary>
    private void StopSession()
    {
        using (_lock.EnterScope())
        {
            // SFPP_EXEMPT: long-lived stream token; no need to dispose it.
            _session?.Cancel();
            _session = null;
            _sessionAccounts = [];
            _latestSummaries.Clear();
        }
    }

    /// <summary>
    /// After a failure, the error goes to the message log only if the connection still reports
    /// Connected. Once disconnected, a broken stream is logged at Debug only.
    /// </summary>
    private async Task RecordSummaryAsync(string account, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var summary in _accountManager.SubscribeSummaryAsync(account, cancellationToken))
            {
                Update(account, day => AccountPerformanceHelpers.ApplySummary(day, summary), summary);
            }
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogCancelled(ex);
            // SFPP_STOP: session stopped.
        }
        catch (Exception ex) when (_connectionManager.Status.State == ConnectionState.Connected)
        {
            LogError(account, ex);
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Debug);
        }
    }

    /// <summary>
    /// Same pattern as RecordSummaryAsync, but PnL values do not update _latestSummaries.
    /// </summary>
    private async Task RecordPnlAsync(string account, CancellationToken cancellationToken)
    {
        try
        {
            await foreach (var pnl in _accountManager.SubscribePnlAsync(account, cancellationToken))
            {
                Update(account, day => AccountPerformanceHelpers.ApplyPnl(day, pnl));
            }
        }
        catch (OperationCanceledException ex) when (cancellationToken.IsCancellationRequested)
        {
            _logger.LogCancelled(ex);
            // SFPP_STOP: session stopped.
        }
        catch (Exception ex) when (_connectionManager.Status.State == ConnectionState.Connected)
        {
            LogError(account, ex);
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Debug);
        }
    }

    /// <summary>
    /// The summary is cached before the trading-day check, so a summary received on a non-trading
    /// day can still seed the first snapshot of the next trading day.
    /// </summary>
    private void Update(string account, Action<AccountDaySnapshotEntity> apply, AccountSummaryDto? summary = null)
    {
        var now = _timeProvider.GetUtcNow();
        var today = AccountPerformanceHelpers.GetTradingDate(now, _tradingDayZone);
        using (_lock.EnterScope())
        {
            if (summary is not null)
            {
                _latestSummaries[account] = summary;
            }

            // Dates that IsTradingDay rejects get no snapshot, no dirty mark and no event.
            if (!AccountPerformanceHelpers.IsTradingDay(today))
            {
                return;
            }

            // Finds today's snapshot or creates one, passing the latest cached summary for this
            // account, which may be null.
            var day = AccountPerformanceHelpers.GetOrAddDay(
                GetHistoryEntity(account).Days,
                today,
                now,
                _latestSummaries.GetValueOrDefault(account));
            apply(day);
            day.LastUpdate = now;
            _dirty.Add(account);
        }

        HistoryChanged?.Invoke(account);
    }

    /// <summary>
    /// Repository writes run under the lock, so readers and stream updates wait while saving. On an
    /// IO or access error the account is still dropped from _dirty. Any other exception escapes
    /// before _dirty is cleared.
    /// </summary>
    private void Save()
    {
        using (_lock.EnterScope())
        {
            foreach (var account in _dirty)
            {
                try
                {
                    _repository.Save(_histories[account]);
                }
                catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException)
                {
                    LogError(account, ex);
                }
            }

            _dirty.Clear();
        }
    }

    /// <summary>
    /// Callers must hold _lock. On first access the history is normalized: the account is set, null
    /// movements become an empty list, and days and movements are sorted by date.
    /// </summary>
    private AccountHistoryEntity GetHistoryEntity(string account)
    {
        if (_histories.TryGetValue(account, out var history))
        {
            return history;
        }

        history = _repository.Get(account);
        history.Account = account;
        history.Days.Sort((a, b) => a.Date.CompareTo(b.Date));
        history.CashMovements ??= [];
        history.CashMovements.Sort((a, b) => a.Date.CompareTo(b.Date));
        _histories[account] = history;
        // If pruning removed any days, the account is marked dirty so the pruned history is
        // written back on the next save.
        if (AccountPerformanceHelpers.RemoveNonTradingDays(history.Days, _timeProvider.GetUtcNow()) > 0)
        {
            _dirty.Add(account);
        }
        return history;
    }

    /// <summary>
    /// Reports an account-scoped failure to the user-facing message log at Error severity.
    /// </summary>
    private void LogError(string account, Exception ex)
    {
        _messageLogManager.Add(
            MessageSeverity.Error,
            "Account",
            $"Performance recording ({account}): {ex.Message}",
            ex);
    }
}
