using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IApiClients;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using Microsoft.Extensions.Logging;

namespace CYRINO.Domain.Managers;

public class ReleaseStatsBackfillManager(IReleaseStatsManager releaseStatsManager,
                                         IEconomicHistoryManager economicHistoryManager,
                                         ICalendarStatsManager calendarStatsManager,
                                         IContractManager contractManager,
                                         IIbkrApiClient ibkrApiClient,
                                         IMessageLogManager messageLogManager,
                                         TimeProvider timeProvider,
                                         ILogger<ReleaseStatsBackfillManager> logger,
                                         ISettingsManager? settingsManager = null,
                                         IBrokerClient? brokerClient = null) : IReleaseStatsBackfillManager
{
    #region Fields

    readonly Lock _lock = new();
    private readonly ISettingsManager? _settingsManager = settingsManager;
    private readonly IBrokerClient? _brokerClient = brokerClient;
    private readonly IReleaseStatsManager _releaseStatsManager = releaseStatsManager;
    private readonly IEconomicHistoryManager _economicHistoryManager = economicHistoryManager;
    private readonly ICalendarStatsManager _calendarStatsManager = calendarStatsManager;
    private readonly IIbkrApiClient _ibkrApiClient = ibkrApiClient;
    private readonly IContractManager _contractManager = contractManager;
    private readonly IMessageLogManager _messageLogManager = messageLogManager;
    private readonly TimeProvider _timeProvider = timeProvider;
    private readonly ILogger<ReleaseStatsBackfillManager> _logger = logger;
    private readonly TimeZoneInfo _zone = TradeJournalHelpers.GetTradeDayTimeZone();

    /// <summary>
    /// Owners are keyed by reference, so two owners that compare equal still keep separate entries.
    /// </summary>
    readonly Dictionary<object, IReadOnlyList<EconomicEventKeyDto>> _watched = new(ReferenceEqualityComparer.Instance);

    /// <summary>The reference ticker for this pass, resolved from the settings. Refreshed at the top of each scan; a change restarts the pass against the new symbol.</summary>
    private string Symbol { get; set; } = "SPY"; // Replaced at the start of the pass.

    /// <summary>
    /// The reference ticker readings are kept for, resolved from the current settings.
    /// </summary>
    public string ReferenceTicker => GetSymbol();

    #endregion

    #region Public methods

    /// <inheritdoc/>
    public void Watch(object owner, IReadOnlyList<EconomicEventKeyDto> events)
    {
        using var _ = _lock.EnterScope();
        // The list is copied, so later changes to the caller's list do not reach the pass; a
        // second Watch by the same owner replaces its earlier events.
        _watched[owner] = [.. events];
        Wake();
    }

    /// <inheritdoc/>
    public void Unwatch(object owner)
    {
        using var _ = _lock.EnterScope();
        if (_watched.Remove(owner))
        {
            Wake();
        }
    }

    /// <inheritdoc/>
    public async Task RunAsync(CancellationToken cancellationToken)
    {
        Symbol = GetSymbol();
        Log(ReleaseStatsHelpers.FormatBackfillStarted(Symbol));
        HashSet<string> failed = [];
        ContractDto? contract = null;
        var stored = 0;
        var added = 0;
        var unavailable = 0;
        var storedTotal = 0;
        var addedTotal = 0;
        string? history = null;
        (int Events, int Jobs, int Releases)? announced = null;

        try
        {
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var ticker = GetSymbol();
                // A changed ticker drops the looked-up contract and the failure keys, since both
                // belong to the previous symbol; the running totals carry on.
                if (ticker != Symbol)
                {
                    Symbol = ticker;
                    contract = null;
                    failed.Clear();
                    Log(ReleaseStatsHelpers.FormatBackfillStarted(Symbol));
                }

                // A watch change mid-pass completes the wake task, so the wait below returns at once.
                int captured;
                IReadOnlyList<EconomicEventKeyDto> events;
                Task wake;
                using (_lock.EnterScope())
                {
                    List<EconomicEventKeyDto> watched = [];
                    watched.AddRange(_watched.Values.SelectMany(x => x).Distinct()); // Distinct, because two panes can watch the same combination.
                    events = watched;
                    // The generation and the wake task are read under the same lock as the watched
                    // set, so a Watch or Unwatch that lands after this snapshot always shows up as
                    // a changed generation or a completed wake.
                    captured = _generation;
                    wake = _wake.Task;
                }

                var interrupted = false;
                List<EconomicEventKeyDto> queued = [];
                IReadOnlyDictionary<EconomicEventKeyDto, IReadOnlyList<EconomicReleaseDto>>? cached = null;

                try
                {
                    // No watched events means no cache lookup, and the fallback schedule stays in
                    // use without a contract lookup.
                    cached = events.Count == 0 ? null : _economicHistoryManager.GetCachedHistory(events);
                    var hours = ReleaseStatsHelpers.GetFallbackRegularSchedule();
                    // The contract is only looked up once there is cached history to judge; a
                    // failed lookup throws into the pass handler below, counts as unavailable, and
                    // is retried on the next scan because the contract stays null.
                    if (cached?.Count > 0)
                    {
                        hours = await _calendarStatsManager.GetRegularHoursAsync(contract ??= await LookUpAsync(cancellationToken), cancellationToken);
                    }

                    List<(EconomicEventKeyDto Event, List<EconomicReleaseDto> Queued)> waiting = [];

                    foreach (var economicEvent in events)
                    {
                        var releases = cached?.GetValueOrDefault(economicEvent);
                        // Events with no cached history, or whose stored averages already cover
                        // them, are left out of the queue altogether.
                        if (releases is null || !ReleaseStatsHelpers.NeedsBackfill(releases, _releaseStatsManager.GetAverages(Symbol, economicEvent), hours))
                        {
                            continue;
                        }

                        queued.Add(economicEvent);
                        // Candidates drop releases that already failed for this symbol or already
                        // have a saved result, so the queued count reports only what is still to
                        // fetch.
                        waiting.Add((economicEvent, [.. ReleaseStatsHelpers.GetBackfillCandidates(releases, _timeProvider.GetUtcNow(), _zone, hours).Where(x => !failed.Contains(CalendarStatsHelpers.GetKey(Symbol, x)) && _releaseStatsManager.Get(Symbol, economicEvent, x) is null)]));
                    }

                    (int Events, int Jobs, int Releases) size = (events.Count, queued.Count, waiting.Sum(x => x.Queued.Count));
                    // Announced only when the queue's shape differs from the last announcement, so
                    // rescans that find the same work stay quiet.
                    if (size.Releases > 0 && (announced is null || size.Events != announced.Value.Events || size.Jobs != announced.Value.Jobs || size.Releases != announced.Value.Releases))
                    {
                        announced = size;
                        Log(ReleaseStatsHelpers.FormatBackfillQueued(size.Events, size.Jobs, size.Releases));
                    }

                    foreach (var (Event, Queued) in waiting)
                    {
                        foreach (var release in Queued)
                        {
                            // Re-read per release, because each save can complete the averages for
                            // this combination.
                            if (ReleaseStatsHelpers.HasCalendarAverages(_releaseStatsManager.GetAverages(Symbol, Event)))
                            {
                                break; // Averages already exist for this combination, so the rest of its releases are not needed.
                            }

                            if (failed.Contains(CalendarStatsHelpers.GetKey(Symbol, release)) || _releaseStatsManager.Get(Symbol, Event, release) is not null)
                            {
                                continue; // Own results arriving between the passes should not be duplicated.
                            }

                            // The generation moves whenever Watch or Unwatch runs, so a changed
                            // watched set ends this combination before a request goes out, and the
                            // outer scan starts over with the new set.
                            if (Volatile.Read(in _generation) != captured)
                            {
                                interrupted = true;
                                break;
                            }

                            var request = new GetEconomicReleaseStatsRequest { Contract = contract, Release = release };

                            // Reuse cached stats so a restart does not re-fetch every release.
                            CalendarEventStatsDto? cachedStats;
                            try { cachedStats = _calendarStatsManager.GetCachedReleaseStats(request); }
                            catch (Exception ex) when (ex is not OperationCanceledException) { LogHelpers.LogCaught(_logger, ex); cachedStats = null; } // Cancellation bubbles up to the pass's outer handler; any other failure just falls through to a live fetch.

                            if (cachedStats is not null)
                            {
                                // Cache Hit; Save and Skip.
                                _releaseStatsManager.Save(Symbol, Event, release, cachedStats);
                                stored++;
                                storedTotal++;
                                await Task.Yield(); // Keeps the backfill cooperative even when the cache serves it; a real fetch already yields by awaiting.
                                continue;
                            }

                            // Cache miss; Fetch and Save.
                            await WaitForIdleAsync(cancellationToken);
                            // Checked again after the idle wait, because that wait can last many
                            // poll intervals and the watched set may have changed meanwhile; no
                            // budget is reserved for a fetch that is abandoned here.
                            if (Volatile.Read(in _generation) != captured)
                            {
                                interrupted = true;
                                break;
                            }

                            // Reserve the budget before the request goes out.
                            lock (_sent)
                            {
                                for (var i = 0; i < 2; i++) // Two historical requests per fetch.
                                {
                                    _sent.Add(_timeProvider.GetUtcNow());
                                }
                            }
                            // Cleared after each reservation, so the next fetch that has to wait
                            // can report its own hold-off once.
                            _waitNoticed = false;

                            try
                            {
                                var stats = await _calendarStatsManager.GetReleaseStatsAsync(request, cancellationToken);
                                _releaseStatsManager.Save(Symbol, Event, release, stats);
                                added++;
                                addedTotal++;
                            }
                            catch (Exception ex) when (ex is not OperationCanceledException)
                            {
                                LogHelpers.LogCaught(_logger, ex);
                                // The key keeps this release out of later scans for the same
                                // symbol until the ticker changes, so a release that cannot be
                                // fetched is not retried every pass.
                                failed.Add(CalendarStatsHelpers.GetKey(Symbol, release));
                                unavailable++;
                                // Only the first failure message of a pass is kept for the
                                // summary.
                                history ??= ex.Message;
                            }

                            // The pause follows every request, successful or not.
                            await Task.Delay(CalendarStatsConstants.BackfillPause, _timeProvider, cancellationToken);
                        }

                        if (interrupted)
                        {
                            break;
                        }
                    }
                }
                catch (Exception ex) when (ex is not OperationCanceledException)
                {
                    LogHelpers.LogCaught(_logger, ex);
                    unavailable++;
                    history ??= ex.Message;
                }

                // An interrupted pass skips both the summary and the wait; its counters carry into
                // the next pass's summary.
                if (interrupted)
                {
                    continue; // The watched set changed; rescan at once.
                }

                // A pass that did nothing logs nothing; the counters reset only after a summary is
                // written.
                if (stored + added + unavailable > 0)
                {
                    // The last figure counts queued combinations that still lack averages after
                    // this pass.
                    Log(ReleaseStatsHelpers.FormatBackfillPass(stored, added, unavailable, history, queued.Count(x => !ReleaseStatsHelpers.HasCalendarAverages(_releaseStatsManager.GetAverages(Symbol, x)))));
                    stored = 0;
                    added = 0;
                    unavailable = 0;
                    history = null;
                }

                // Either a watch change or the rescan interval ends the wait; cancellation ends
                // the delay with an exception, which leaves the loop through the finally below.
                await Task.WhenAny(wake, Task.Delay(CalendarStatsConstants.BackfillRescanInterval, _timeProvider, cancellationToken));
            }
        }
        finally
        {
            // Runs on cancellation too, reporting the totals across every pass and ticker change.
            Log(ReleaseStatsHelpers.FormatBackfillStopped(storedTotal, addedTotal));
        }
    }

    #endregion

    #region Private methods

    /// <summary>
    /// The reference ticker the backfill reads, resolved from the settings through the contract rules.
    /// </summary>
    string GetSymbol() => CalendarStatsHelpers.GetReferenceTicker(_settingsManager?.GetAppSettings().ReleaseStatsTicker, _brokerClient?.Capabilities ?? BrokerCapabilities.None);

    /// <summary>The contract everything is fetched against, looked up by the reference symbol.</summary>
    private async Task<ContractDto> LookUpAsync(CancellationToken cancellationToken)
    {
        try
        {
            // An empty search result becomes an exception, so a missing listing goes through the
            // same log-and-rethrow path as a failed search.
            return (await _contractManager.SearchSymbolAsync(Symbol, cancellationToken)).FirstOrDefault()?.Contract ?? throw new InvalidOperationException($"No listing of {Symbol}.");
        }
        catch (Exception ex) when (ex is not OperationCanceledException)
        {
            Log($"Release averages: {Symbol} could not be looked up ({ex.Message}); trying again later.");
            throw;
        }
    }

    /// <summary>One of this feature's own entries in the diagnostics log.</summary>
    private void Log(string text) => _messageLogManager.Add(MessageSeverity.Information, "Calendar", text, null);

    /// <summary>
    /// Bumps the generation the pass checks between releases, wakes a waiting pass, and replaces the wake source so the next wait sleeps.
    /// </summary>
    private void Wake()
    {
        // Callers hold the lock, so the bump and the swap of the wake source are seen together by
        // the pass's snapshot.
        _generation++;
        _wake.TrySetResult();
        // Continuations run asynchronously, so completing the old source never resumes the pass
        // inline while the lock is held.
        _wake = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    #region Guarded pacing state

    /// <summary>Whether the wait for IBKR has been reported for the backfill that is now waiting.</summary>
    private bool _waitNoticed;

    #endregion

    /// <summary>Holds the pass off until IBKR has no historical requests pending, the send budget is free, and the idle gap has elapsed with nothing sent. Called before each fetch.</summary>
    private async Task WaitForIdleAsync(CancellationToken cancellationToken)
    {
        DateTimeOffset? idleSince = null;
        DateTimeOffset waitingSince = _timeProvider.GetUtcNow();

        while (true)
        {
            var now = _timeProvider.GetUtcNow();

            DateTimeOffset budgetFreeAt;
            lock (_sent)
            {
                // Stamps older than the historical window no longer count against the budget;
                // pruning happens under the same lock used for reserving.
                _sent.RemoveAll(x => now - x >= MarketDataConstants.HistoricalWindow);
                budgetFreeAt = ReleaseStatsHelpers.GetBackfillBudgetFreeAt(_sent, now);
            }

            var pending = _ibkrApiClient.PendingHistoricalRequests;
            // Any pending IBKR request or a budget not yet free resets the idle clock, so the idle
            // gap must pass in one unbroken stretch.
            if (pending > 0 || budgetFreeAt > now)
            {
                idleSince = null;
            }
            else
            {
                // idleSince is set on the first idle poll; with a zero idle gap the method returns
                // on that same poll.
                var elapsed = now - (idleSince ??= now);
                if (elapsed >= CalendarStatsConstants.BackfillIdleGap)
                {
                    return;
                }
            }

            // Reported once per fetch, and only when the hold-off has lasted past the notice delay.
            if (!_waitNoticed && idleSince is null && now - waitingSince >= CalendarStatsConstants.BackfillWaitNoticeDelay)
            {
                _waitNoticed = true;
                Log(ReleaseStatsHelpers.FormatBackfillWaiting(pending, budgetFreeAt, now));
            }

            await Task.Delay(CalendarStatsConstants.BackfillPollInterval, _timeProvider, cancellationToken);
        }
    }

    #endregion

    #region Fields

    /// <summary>The source a waiting pass listens on. Replaced whenever the watched set changes (<see cref="Wake"/>).</summary>
    private TaskCompletionSource _wake = new(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>
    /// Bumped each time <see cref="Wake"/> runs, under the lock. The pass captures it before a scan and re-checks it before each send, so a change to the watched set interrupts the pass.
    /// </summary>
    private int _generation;

    /// <summary>When release requests were recently sent, stamped just before each fetch and pruned to the historical window. One fetch adds two records.</summary>
    private readonly List<DateTimeOffset> _sent = [];

    #endregion
}
