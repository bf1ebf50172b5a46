/*
 * Keeps a per-trade-day journal of fills and intraday PnL samples for the broker's accounts,
 * cached in memory and persisted through the repository. RecordAsync starts one PnL subscription
 * task per account, optionally imports past executions once, then pulls current executions on a
 * fixed interval or sooner after RequestExecutionsRefresh. Executions and flex trades become fill
 * entities, are bucketed by the trade day of their time, merged into that day's list, and only
 * changed days are saved. PnL samples live in memory for one day and are saved on an interval, on
 * day change and by Flush. Cache access happens under one lock, and events are raised after it is
 * released.
 */
using DrabeTia.Mapper.Domain;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Account;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Flex;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Entities;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Interfaces.IRepositories;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class TradeJournalManager(
    IBrokerClient brokerClient,
    IAccountManager accountManager,
    ITradeJournalRepository repository,
    TimeProvider timeProvider,
    ILogger<TradeJournalManager> logger
) : ITradeJournalManager
{
    /// <summary>
    /// Guards _fills and every _pnl field; repository saves for them also run while it is held.
    /// </summary>
    private readonly Lock _lock = new();

    /// <summary>
    /// One zone for all trade-day bucketing, so fill days, the PnL day and Today agree.
    /// </summary>
    private readonly TimeZoneInfo _zone = TradeJournalHelpers.GetTradeDayTimeZone();

    /// <summary>Fills per trade day, read from the repository on first use.</summary>
    private readonly Lazy<Dictionary<DateOnly, List<FillEntity>>> _fills = new(() =>
        repository.GetFillDays().ToDictionary(x => x, x => repository.GetFills(x).ToList())
    );

    /// <summary>
    /// Day whose samples are held in _pnlSamples; null until the first RecordPnl call that carries
    /// a value.
    /// </summary>
    private DateOnly? _pnlDay;

    private List<PnlSampleEntity> _pnlSamples = [];
    /// <summary>
    /// Time of the last save of _pnlSamples, or of their load on a day change.
    /// </summary>
    private DateTimeOffset _pnlSavedAt;
    /// <summary>
    /// True once samples were added after the last save; Flush and a day change only write when it
    /// is set.
    /// </summary>
    private bool _pnlDirty;

    /// <summary>
    /// Hand-off between callers of <see cref="RequestExecutionsRefresh"/> and the single
    /// <c>RecordAsync</c> loop that does the broker calls. Capacity 1 collapses any burst
    /// of requests into a single pending refresh.
    /// </summary>
    private readonly SemaphoreSlim _refreshRequested = new(0, 1);

    /// <summary>
    /// True only while the background <c>RecordAsync</c> loop is running; gates
    /// <see cref="RequestExecutionsRefresh"/>.
    /// </summary>
    private volatile bool _recording;

    /// <summary>
    /// Raised when fills were added, changed or removed, and when ExecutionsError gets a new
    /// message or is cleared without new fills.
    /// </summary>
    public event Action? FillsChanged;

    public event Action? PnlChanged;

    /// <summary>Raised with every batch of executions passed to <see cref="ImportExecutions"/>.</summary>
    public event Action<IReadOnlyList<ExecutionDto>>? ExecutionsReceived;

    /// <summary>
    /// Message of the last failed executions pull; reset to null by the next successful one.
    /// </summary>
    public string? ExecutionsError { get; private set; }

    /// <summary>
    /// Read from timeProvider, so a fake time provider controls which day counts as today.
    /// </summary>
    public DateOnly Today => timeProvider.GetUtcNow().GetTradeDay(_zone);

    public async Task RecordAsync(CancellationToken cancellationToken)
    {
        // Each account's PnL stream runs on its own task, outside of the refresh loop below.
        var pnlStreams = brokerClient
            .Accounts
            .Select(account =>
                Task.Run(
                    async () =>
                    {
                        // Every exception is caught inside the task, so the Task.WhenAll at the
                        // end of RecordAsync does not throw for a failed stream.
                        try
                        {
                            await foreach (
                                var pnl in accountManager.SubscribePnlAsync(
                                    account,
                                    cancellationToken
                                )
                            )
                                RecordPnl(account, pnl);
                        }
                        catch (OperationCanceledException ex)
                        {
                            logger.LogCancelled(ex, nameof(RecordAsync));
                        }
                        catch (Exception ex)
                        {
                            logger.LogCaught(ex, LogLevel.Warning, nameof(RecordAsync));
                        }
                    },
                    CancellationToken.None
                )
            )
            .ToList();

        // Set only after the PnL tasks are started; refresh requests made before this are ignored.
        _recording = true;
        try
        {
            if (brokerClient.Capabilities.HasFlag(BrokerCapabilities.ExecutionsHistory))
                await ImportPastExecutionsAsync(cancellationToken);

            while (!cancellationToken.IsCancellationRequested)
            {
                // Drain anything that piled up during the previous sleep.
                while (_refreshRequested.Wait(0)) { }

                await RecordExecutionsAsync(cancellationToken);

                // A fresh linked source each pass lets the losing wait be cancelled, so no Delay
                // timer or stale semaphore waiter survives to swallow a later Release.
                using var wait = CancellationTokenSource.CreateLinkedTokenSource(
                    cancellationToken
                );
                var timeout = Task.Delay(
                    AccountConstants.ExecutionsRefreshInterval,
                    timeProvider,
                    wait.Token
                );
                var refresh = _refreshRequested.WaitAsync(wait.Token);
                var woken = await Task.WhenAny(timeout, refresh);
                await wait.CancelAsync();
                // When the outer token fired, WhenAny returned a cancelled task; this throw leaves
                // the loop through the catch below.
                cancellationToken.ThrowIfCancellationRequested();

                // A requested refresh still waits FillRefreshDelay before the next pull.
                if (woken == refresh)
                    await Task.Delay(TradeJournalConstants.FillRefreshDelay, timeProvider, cancellationToken);
            }
        }
        catch (OperationCanceledException ex)
        {
            logger.LogCancelled(ex, nameof(RecordAsync));
        }
        finally
        {
            _recording = false;
        }

        // The PnL streams end on the same token; waiting for them before Flush lets their last
        // samples be written.
        await Task.WhenAll(pnlStreams);
        Flush();
    }

    /// <summary>
    /// Does nothing unless RecordAsync is looping; a second request while one is pending makes
    /// Release throw SemaphoreFullException, which is logged at Debug and dropped.
    /// </summary>
    public void RequestExecutionsRefresh()
    {
        if (!_recording)
            return;

        try
        {
            _refreshRequested.Release();
        }
        catch (SemaphoreFullException ex)
        {
            // Capacity 1: a refresh is already pending.
            logger.LogCaught(ex, LogLevel.Debug, nameof(RequestExecutionsRefresh));
        }
    }

    /// <summary>
    /// Returns 0 without touching ExecutionsError while disconnected; cancellation is not caught
    /// and reaches the caller.
    /// </summary>
    public async Task<int> RecordExecutionsAsync(CancellationToken cancellationToken = default)
    {
        if (!brokerClient.IsConnected)
            return 0;

        IReadOnlyList<ExecutionDto> executions;
        try
        {
            executions = await brokerClient.GetExecutionsAsync(cancellationToken);
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            // Failures are kept in ExecutionsError rather than only logged.
            logger.LogCaught(ex, LogLevel.Warning, nameof(RecordExecutionsAsync));
            // Compared before overwriting so that repeated identical failures raise FillsChanged
            // only once.
            var changed = ExecutionsError != ex.Message;
            ExecutionsError = ex.Message;
            if (changed)
                FillsChanged?.Invoke();
            return 0;
        }

        var hadError = ExecutionsError is not null;
        ExecutionsError = null;
        var imported = ImportExecutions(executions);
        // When fills were imported, ImportExecutions already raised FillsChanged; this covers a
        // cleared error with nothing new.
        if (imported == 0 && hadError)
            FillsChanged?.Invoke();
        return imported;
    }

    /// <summary>
    /// Returns how many executions MergeFill accepted; for example three executions where two merge
    /// on one day and one is rejected give 2, and that day is saved once.
    /// </summary>
    public int ImportExecutions(IReadOnlyList<ExecutionDto> executions)
    {
        var now = timeProvider.GetUtcNow();
        var imported = 0;

        using (_lock.EnterScope())
        {
            // Collects touched days so each one is saved once per call, with its whole list.
            var changed = new HashSet<DateOnly>();

            foreach (var execution in executions)
            {
                var fill = execution.ToMapped<ExecutionDto, FillEntity>();
                // An execution without a time is stamped with now and so lands in the current
                // trade day.
                fill.Time = execution.Time ?? now;
                fill.RecordedAt = now;

                var day = fill.Time.GetTradeDay(_zone);
                if (!_fills.Value.TryGetValue(day, out var list))
                    _fills.Value[day] = list = [];

                if (!list.MergeFill(fill))
                    continue;

                imported++;
                changed.Add(day);
            }

            foreach (var day in changed)
                repository.SaveFills(day, _fills.Value[day]);
        }

        if (imported > 0)
            FillsChanged?.Invoke();

        // Raised for every batch, even an empty one or one where nothing was imported.
        ExecutionsReceived?.Invoke(executions);

        return imported;
    }

    /// <summary>One-time read of the past fills into the cache.</summary>
    private async Task ImportPastExecutionsAsync(CancellationToken cancellationToken)
    {
        // Computes the start of the history window from the cached fills under the lock, then
        // calls the broker outside it.
        var now = timeProvider.GetUtcNow();

        DateTimeOffset from;
        using (_lock.EnterScope())
            from = _fills.Value.GetPastFillsStart(
                brokerClient.Accounts,
                now,
                _zone,
                AccountConstants.BrokerHistoryLookback
            );

        try
        {
            var executions = await brokerClient.GetPastExecutionsAsync(from, now, cancellationToken);
            var imported = ImportExecutions(executions);
            logger.LogInformation(
                "Past fills read from {From:yyyy-MM-dd}: {Count} fills, {Changed} new or updated",
                from,
                executions.Count,
                imported
            );
        }
        catch (OperationCanceledException)
        {
            // Rethrown so RecordAsync stops; any other failure is only logged and the refresh loop
            // still starts.
            throw;
        }
        catch (Exception ex)
        {
            logger.LogCaught(ex, LogLevel.Warning, nameof(ImportPastExecutionsAsync));
        }
    }

    /// <summary>
    /// The returned count adds fills removed for cancelled trade ids to fills merged, so a call
    /// that only removes two trades returns 2.
    /// </summary>
    public int ImportFlexTrades(
        IReadOnlyList<FlexTradeDto> trades,
        IReadOnlyCollection<string> cancelledTradeIds
    )
    {
        var now = timeProvider.GetUtcNow();
        var imported = 0;

        using (_lock.EnterScope())
        {
            var changed = new HashSet<DateOnly>();

            // Drop cancelled trades from their day's cache.
            if (cancelledTradeIds.Count > 0)
            {
                // Every cached day is scanned because a cancelled id's day is not known in
                // advance.
                foreach (var (day, list) in _fills.Value)
                {
                    var removed = list.RemoveTrades(cancelledTradeIds);
                    if (removed == 0)
                        continue;

                    imported += removed;
                    changed.Add(day);
                }
            }

            foreach (var dto in trades)
            {
                var fill = dto.ToMapped<FlexTradeDto, FillEntity>();

                // Trades without a time are placed at the session close of their trade date, or of today.
                fill.Time = dto.Time ?? (dto.TradeDate?.GetSessionClose(_zone) ?? Today.GetSessionClose(_zone));
                fill.RecordedAt = now;

                var day = fill.Time.GetTradeDay(_zone);
                if (!_fills.Value.TryGetValue(day, out var list))
                    _fills.Value[day] = list = [];

                if (!list.MergeFill(fill))
                    continue;

                imported++;
                changed.Add(day);
            }

            foreach (var day in changed)
                repository.SaveFills(day, _fills.Value[day]);
        }

        if (imported > 0)
            FillsChanged?.Invoke();

        return imported;
    }

    /// <summary>
    /// Updates without a DailyPnl are ignored; the sample day comes from the current time, not from
    /// the update.
    /// </summary>
    public void RecordPnl(string account, AccountPnlDto pnl)
    {
        if (pnl.DailyPnl is not { } value)
            return;

        var now = timeProvider.GetUtcNow();
        var day = now.GetTradeDay(_zone);

        using (_lock.EnterScope())
        {
            // On a day change, unsaved samples of the previous day are written, then the new day's
            // stored samples are loaded so that new samples extend them.
            if (_pnlDay != day)
            {
                if (_pnlDirty && _pnlDay is { } previous)
                    repository.SavePnlSamples(previous, _pnlSamples);

                _pnlDay = day;
                _pnlSamples = repository.GetPnlSamples(day).ToList();
                _pnlSavedAt = now;
            }

            _pnlSamples.AddSample(account, now, value, TradeJournalConstants.PnlSampleInterval);
            _pnlDirty = true;

            // Saves at most once per PnlSaveInterval; samples added in between stay dirty until
            // the next save, a day change or Flush.
            if (now - _pnlSavedAt >= TradeJournalConstants.PnlSaveInterval)
            {
                repository.SavePnlSamples(day, _pnlSamples);
                _pnlSavedAt = now;
                _pnlDirty = false;
            }
        }

        // Raised for each update that carried a value, after the lock is released.
        PnlChanged?.Invoke();
    }

    /// <summary>
    /// Writes the current day's samples only when they changed since the last save.
    /// </summary>
    public void Flush()
    {
        using (_lock.EnterScope())
        {
            if (!_pnlDirty || _pnlDay is not { } day)
                return;

            repository.SavePnlSamples(day, _pnlSamples);
            _pnlSavedAt = timeProvider.GetUtcNow();
            _pnlDirty = false;
        }
    }

    /// <summary>
    /// Returns the sorted, de-duplicated union of cached fill days, Today, stored PnL days and the
    /// day held in memory.
    /// </summary>
    public IReadOnlyList<DateOnly> GetDays()
    {
        using (_lock.EnterScope())
        {
            var days = new SortedSet<DateOnly>(_fills.Value.Keys) { Today };
            days.UnionWith(repository.GetPnlDays());

            if (_pnlDay is { } day)
                days.Add(day);

            return [.. days];
        }
    }

    public IReadOnlyList<PnlSampleDto> GetPnlCurve(DateOnly day, string? account)
    {
        using (_lock.EnterScope())
        {
            // The current PnL day is served from memory, where unsaved samples live; other days
            // are read from the repository.
            var samples =
                day == _pnlDay
                    ? _pnlSamples
                    : repository.GetPnlSamples(day);

            // Here a null account matches only samples whose Account is null, while the fill
            // queries treat null as all accounts.
            return [
                .. samples.Where(x => x.Account == account).OrderBy(x => x.Time).ToList().ToMappedList<PnlSampleEntity, PnlSampleDto>(),
            ];
        }
    }

    /// <summary>Round trips closed on the day, with their stats.</summary>
    public DayPerformanceDto GetDayPerformance(DateOnly day, string? account)
    {
        // All fills up to and including the day are matched, so positions opened earlier can close
        // on it; only trades whose close falls on the day are kept.
        List<ExecutionDto> fills;
        int fillCount;

        using (_lock.EnterScope())
        {
            fills =
            [
                .. _fills
                    .Value.Where(x => x.Key <= day)
                    .SelectMany(x => x.Value)
                    .Where(x => account is null || x.Account == account).ToList().ToMappedList<FillEntity, ExecutionDto>(),
            ];

            // Counts only the day's own fills, unlike the matching input, which spans every
            // earlier day.
            fillCount = _fills.Value.GetValueOrDefault(day, []).Count(x => account is null || x.Account == account);
        }

        // Fills were copied to DTOs under the lock, so matching runs outside it.
        var all = TradeMatchingHelpers.Match(fills);

        var trades = all
            .Where(x => x.CloseTime is { } time && time.GetTradeDay(_zone) == day)
            .ToList();

        return new DayPerformanceDto
        {
            Day = day,
            Trades = trades,
            Stats = TradeStatsHelpers.Compute(trades),
            OpenTrades = all.Count(x => !x.IsClosed),
            FillCount = fillCount,
        };
    }

    /// <summary>This contract's fills in time order, with the legs matched across them.</summary>
    public ContractTradesDto GetContractTrades(string instrumentId, string? account)
    {
        // Collects the contract's fills from every cached day, sorted by time and then by ExecId
        // in ordinal order so fills at equal times keep a fixed order.
        List<ExecutionDto> fills;

        using (_lock.EnterScope())
        {
            fills =
            [
                .. _fills
                    .Value.Values.SelectMany(x => x)
                    .Where(x =>
                        x.Broker.GetInstrumentId(x.ConId, x.InstrumentKey) == instrumentId
                        && (account is null || x.Account == account)
                    )
                    .OrderBy(x => x.Time)
                    .ThenBy(x => x.ExecId, StringComparer.Ordinal).ToList()
                    .ToMappedList<FillEntity, ExecutionDto>(),
            ];
        }

        return new ContractTradesDto
        {
            Fills = fills,
            Legs = TradeMatchingHelpers.MatchLegs(fills),
        };
    }
}
