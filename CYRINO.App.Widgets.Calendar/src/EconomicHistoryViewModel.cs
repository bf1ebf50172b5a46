using System.Collections.ObjectModel;
using System.ComponentModel;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CYRINO.App.Helpers;
using CYRINO.App.ViewModels;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Calendar;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Requests.Calendar;
using Microsoft.Extensions.Logging;

namespace CYRINO.App.Widgets.Calendar;

/// <summary>
/// The dialog for the history of one economic event, newest first. Streams the releases in while
/// showing how far along it is; picking a row shows that release on the chart below it, and the
/// rows on screen get the price moves around their release measured.
/// </summary>
public sealed partial class EconomicHistoryViewModel : ViewModelBase, IDisposable
{
    private readonly IEconomicHistoryManager _manager;
    private readonly ICalendarStatsManager _statsManager;
    private readonly IReleaseStatsManager _releaseStats;
    private readonly EconomicEventKeyDto _event;
    private readonly TimeProvider _timeProvider;
    private readonly CancellationTokenSource _lifetime = new();
    private readonly Dictionary<string, (string Error, DateTimeOffset At)> _errors = [];
    private readonly HashSet<EconomicHistoryRowViewModel> _shownRows = [];
    private readonly List<EconomicHistoryRowViewModel> _pendingStats = [];
    private readonly HashSet<string> _runningStats = [];
    private bool _started;
    private bool _disposed;
    private CancellationTokenSource? _statsLoad;
    private Task<ContractDto>? _contract;
    private ITimer? _statsClock;
    private bool _statsPumpPosted;
    private readonly ILogger _logger;

    /// <summary>
    /// The note on a row whose moves are unknown because we are not connected: those need the
    /// ticker's closes, which IB alone serves.
    /// </summary>
    public const string StatsNotConnectedText = "Connect to IB to see the price moves.";

    /// <summary>
    /// The note on a row whose moves we are connected and waiting to measure.
    /// </summary>
    public const string StatsLoadingText = "Loading price moves…";

    public EconomicHistoryViewModel(
        IEconomicHistoryManager manager,
        ICalendarStatsManager statsManager,
        IReleaseStatsManager releaseStats,
        CalendarEventDto item,
        EconomicReleaseChartViewModel chart,
        TimeProvider timeProvider,
        ILogger logger)
    {
        _logger = logger;
        _manager = manager;
        _statsManager = statsManager;
        _releaseStats = releaseStats;
        _timeProvider = timeProvider;
        Chart = chart;
        Country = item.TypeName;
        Name = item.Company;
        FlagCode = CountryFlagHelpers.GetCode(item.TypeName);
        StatusText = "Loading…";
        Averages = new();
        _event = new(Country, Name);
        Chart.PropertyChanged += OnChartChanged;
        _releaseStats.Changed += OnReleaseStatsChanged;
        // A chart already connected when the dialog opens raises no IsConnected change, so the
        // stats start here.
        if (Chart.IsConnected) StartStats();
    }

    public string Country { get; }
    public string Name { get; }
    public string Title => Name + " — history";
    public string Subtitle => Country;
    public string? FlagCode { get; }
    public bool HasFlag => FlagCode != null;

    /// <summary>
    /// The chart of the prices around the selected release.
    /// </summary>
    public EconomicReleaseChartViewModel Chart { get; }

    /// <summary>
    /// The rows, newest first, one per day this event is known to have happened.
    /// </summary>
    public ObservableCollection<EconomicHistoryRowViewModel> Rows { get; } = [];

    [ObservableProperty]
    private EconomicHistoryRowViewModel? _selectedRow;

    partial void OnSelectedRowChanged(EconomicHistoryRowViewModel? value)
    {
        Chart.Show(value?.Release);
    }

    [ObservableProperty]
    private string _statusText;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEmptyText))]
    private bool _isLoading;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasError))]
    private bool _isFailed;

    public bool HasError => IsFailed;

    /// <summary>
    /// The rows pulled so far. Kept as its own count because "nothing to show" may only be said
    /// once the history is known to be complete.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasEmptyText))]
    private int _rowCount;

    /// <summary>
    /// Whether the history is known to be complete while nothing has turned up. While it is still
    /// coming in, zero rows is not yet an answer.
    /// </summary>
    public bool HasEmptyText => !IsLoading && RowCount == 0;

    /// <summary>
    /// The explanation for a history that came back empty, said once the whole window has been
    /// checked.
    /// </summary>
    public string EmptyText =>
        $"No release of this event in Nasdaq's calendar in the last 365 days.";

    /// <summary>
    /// The averages of the price moves over every release whose moves are stored so far: the
    /// average of the moves that went up and the average of those that went down, kept apart.
    /// None while nothing has been measured.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasAverages))]
    [NotifyPropertyChangedFor(nameof(HasStats))]
    [NotifyPropertyChangedFor(nameof(AverageCountText))]
    [NotifyPropertyChangedFor(nameof(StatsSample))]
    [NotifyPropertyChangedFor(nameof(AverageToolTip))]
    [NotifyPropertyChangedFor(nameof(AverageUp))]
    [NotifyPropertyChangedFor(nameof(AverageDown))]
    private CalendarStatsAveragesDto _averages;

    partial void OnAveragesChanged(CalendarStatsAveragesDto value)
    {
        AverageUp = new(value.Up, isUp: true);
        AverageDown = new(value.Down, isUp: false);
    }

    public bool HasAverages => Averages.ReleaseCount > 0;

    public bool HasStats => HasAverages;

    public string AverageCountText => CalendarStatsHelpers.FormatAverageCount(Averages.ReleaseCount);

    public string StatsSample => AverageCountText;

    /// <summary>
    /// The average of the ups among the moves of every release measured so far.
    /// </summary>
    public EconomicHistoryAverageLine AverageUp { get; private set; } = new(new(), isUp: true);

    /// <summary>
    /// The average of the downs among them, like <see cref="AverageUp"/>.
    /// </summary>
    public EconomicHistoryAverageLine AverageDown { get; private set; } = new(new(), isUp: false);

    public string AverageToolTip =>
        $"Averages of the {AverageCountText} measured so far on {Chart.Ticker}. Avg up: the mean " +
        "of each change's moves up, and of each range over the releases whose change in that " +
        "window went up; Avg down the same down (a flat move counts in neither). Hover a cell " +
        "for how many it covers. Rows are measured as they come on screen.";

    public void Start()
    {
        // Runs once; a second call or one after disposal does nothing.
        if (_started || _disposed) return;
        _started = true;
        IsLoading = true;
        var request = new GetEconomicHistoryRequest { Country = Country, Name = Name };
        var token = _lifetime.Token;
        _ = Task.Run(async () =>
        {
            // The trading hours are fetched before the history; a failure there yields null and
            // the history still loads, while a cancellation ends the task.
            request.TradingHours = await GetLookbackHoursAsync(token).ConfigureAwait(false);
            await RunAsync(request, token).ConfigureAwait(false);
        }, token);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        // Handlers are removed before StopStats so nothing reacts to the teardown.
        Chart.PropertyChanged -= OnChartChanged;
        _releaseStats.Changed -= OnReleaseStatsChanged;
        StopStats();
        // Cancelling the lifetime also cancels the linked stats load and any history still
        // streaming.
        _lifetime.Cancel();
        _lifetime.Dispose();
        Chart.Dispose();
    }

    /// <summary>
    /// Marks a row as on screen: shows its stats and queues it for a measurement.
    /// </summary>
    public void ShowRow(EconomicHistoryRowViewModel row)
    {
        // Add returns false for a row already shown, so repeated calls do not queue it twice.
        if (_disposed || !_shownRows.Add(row)) return;
        ApplyStats(row);
        QueueStats(row, _timeProvider.GetUtcNow());
    }

    /// <summary>
    /// Marks a row as off screen, dropping it from the queue if it was still waiting.
    /// </summary>
    public void HideRow(EconomicHistoryRowViewModel row)
    {
        // Only a row still waiting is reapplied, so its loading note goes away; a running
        // measurement is left to finish.
        if (!_shownRows.Remove(row) || !_pendingStats.Remove(row)) return;
        ApplyStats(row);
    }

    private string Key(EconomicHistoryRowViewModel row) => CalendarStatsHelpers.GetKey(Chart.Ticker, row.Release);

    /// <summary>
    /// The stored measurement of this occurrence, after this dialog's own last failure if there
    /// was one: a retry is newer than what is stored.
    /// </summary>
    private StatsEntry? GetEntry(EconomicHistoryRowViewModel row, string key)
    {
        // A failure recorded by this dialog wins over the stored entry, since it is the more
        // recent attempt.
        if (_errors.TryGetValue(key, out var failed)) return new(null, failed.Error, failed.At);
        var stored = _releaseStats.Get(Chart.Ticker, _event, row.Release);
        return stored == null ? null : new(stored.Stats, null, stored.MeasuredAt);
    }

    private void OnReleaseStatsChanged(ReleaseStatsChangedDto change)
    {
        // Raised from any thread; filtered on the event here and on the symbol on the UI thread,
        // where the chart's ticker is read.
        if (change.Event != _event) return;
        Dispatcher.UIThread.Post(() =>
        {
            // A change made on another symbol and the disposal in between are revalidated here.
            if (_disposed || change.Symbol != ReleaseStatsHelpers.NormalizeSymbol(Chart.Ticker)) return;
            // Every row, not just the shown ones.
            foreach (var row in Rows) ApplyStats(row);
            UpdateAverages();
        });
    }

    /// <summary>
    /// Reloads the moves on a ticker change, starts them on the first connection, and resets them
    /// on a disconnection.
    /// </summary>
    private void OnChartChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (_disposed) return;
        if (e.PropertyName == nameof(EconomicReleaseChartViewModel.IsConnected))
        {
            if (Chart.IsConnected) StartStats();
            else StopStats();
        }
        else if (e.PropertyName == nameof(EconomicReleaseChartViewModel.Ticker) && Chart.IsConnected)
        {
            StartStats();
        }
    }

    /// <summary>
    /// Shows a row's stats now when there is nothing to measure for it, otherwise queues it for a
    /// measurement: not while running, not once measured and final, and not again until
    /// <see cref="CalendarStatsConstants.LiveRefreshInterval"/> passes for one that is not.
    /// </summary>
    private void QueueStats(EconomicHistoryRowViewModel row, DateTimeOffset now)
    {
        // Without a connection nothing can be measured, so the row only gets its stored stats and
        // the not-connected note.
        if (_statsLoad == null)
        {
            ApplyStats(row);
            return;
        }
        var key = Key(row);
        if (_runningStats.Contains(key) || _pendingStats.Contains(row)) return;
        var entry = GetEntry(row, key);
        // Final measurements never change, so they are never queued again.
        if (entry is { Stats.IsFinal: true }) return;
        // A measurement that is not final is refreshed only once the refresh interval has passed
        // since it was taken or failed.
        if (entry != null && now - entry.At < CalendarStatsConstants.LiveRefreshInterval) return;
        _pendingStats.Add(row);
        ApplyStats(row);
        // One pump is posted at a time; Background priority lets a burst of rows coming on screen
        // all queue before the pump starts any.
        if (_statsPumpPosted) return;
        _statsPumpPosted = true;
        Dispatcher.UIThread.Post(PumpStats, DispatcherPriority.Background);
    }

    private void PumpStats()
    {
        // Cleared first so a row queued while this pump runs can post the next one.
        _statsPumpPosted = false;
        var load = _statsLoad;
        // Nothing starts once disconnected or disposed; a null or cancelled load ends the pump.
        if (load is not { IsCancellationRequested: false }) return;
        // At most two measurements run at once; the rest wait in shown order and are pumped again
        // as each one finishes.
        while (_runningStats.Count < 2 && _pendingStats.Count > 0)
        {
            var row = _pendingStats[0];
            _pendingStats.RemoveAt(0);
            var key = Key(row);
            // Two rows can share one key, so a key already running is skipped rather than measured
            // twice.
            if (!_runningStats.Add(key)) continue;
            // The ticker is captured now so the result is saved under the symbol it was measured
            // on, even if the chart's ticker changes meanwhile.
            var ticker = Chart.Ticker;
            // The contract is resolved once per connection and shared by every measurement until
            // StopStats clears it, so a ticker change resolves it afresh.
            _contract ??= Chart.ResolveContractAsync(ticker, load.Token);
            MeasureAsync(key, ticker, row.Release, _contract, load.Token);
        }
    }

    private async void MeasureAsync(string key, string ticker, EconomicReleaseDto release,
        Task<ContractDto> contract, CancellationToken token)
    {
        CalendarEventStatsDto? stats = null;
        string? error = null;
        try
        {
            var request = new GetEconomicReleaseStatsRequest { Contract = await contract.ConfigureAwait(false), Release = release };
            stats = await _statsManager.GetReleaseStatsAsync(request, token).ConfigureAwait(false);
            _releaseStats.Save(ticker, _event, release, stats);
        }
        catch (OperationCanceledException ex) when (token.IsCancellationRequested) { _logger.LogCancelled(ex); }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            error = ex.ToUserMessage();
        }
        Dispatcher.UIThread.Post(() =>
        {
            // A result from a cancelled load is dropped whole: StopStats has already cleared the
            // running and error sets, and removing the key here would disturb a newer load.
            if (token.IsCancellationRequested || _disposed) return;
            _runningStats.Remove(key);
            // A failure is kept with its time so the row shows the error and is not retried before
            // the refresh interval passes; a success drops any earlier failure.
            if (error != null) _errors[key] = (error, _timeProvider.GetUtcNow());
            else _errors.Remove(key);
            // Every row with this key, not just the shown ones, shares the measurement.
            foreach (var row in Rows)
                if (Key(row) == key) ApplyStats(row);
            UpdateAverages();
            PumpStats();
        });
    }

    /// <summary>
    /// The stats to show on a row now: measured when there are some, failed when their measurement
    /// failed, none otherwise.
    /// </summary>
    private void ApplyStats(EconomicHistoryRowViewModel row)
    {
        var key = Key(row);
        var entry = GetEntry(row, key);
        row.Stats = entry?.Stats;
        row.StatsNote = GetStatsNote(row, key, entry);
    }

    private string? GetStatsNote(EconomicHistoryRowViewModel row, string key, StatsEntry? entry)
    {
        if (entry?.Error != null) return "Price moves could not be loaded: " + entry.Error;
        var stats = entry?.Stats;
        // A release still in the future has no after-moves yet, so this note comes before any
        // check on the stats.
        if (stats is { Moment: { } moment } && moment > _timeProvider.GetUtcNow())
            return "Not released yet: the 15m / 30m moves come once it is.";
        if (stats != null) return null;
        if (_statsLoad == null) return StatsNotConnectedText;
        // Connected but neither queued nor running means the row is final or fresh enough, so it
        // has no note.
        return _pendingStats.Contains(row) || _runningStats.Contains(key) ? StatsLoadingText : null;
    }

    private void StartStats()
    {
        // Stopping first cancels the old load and clears its queue, so a ticker change starts from
        // nothing on the new symbol.
        StopStats();
        _statsLoad = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        // Ticking requeues the shown rows whose measurement is not final yet
        _statsClock = _timeProvider.CreateTimer(
            _ => Dispatcher.UIThread.Post(OnStatsClock),
            null, CalendarStatsConstants.LiveRefreshInterval, CalendarStatsConstants.LiveRefreshInterval);
        var now = _timeProvider.GetUtcNow();
        // Copied to a list because QueueStats can post and change state while iterating.
        foreach (var row in Rows.Where(_shownRows.Contains).ToList()) QueueStats(row, now);
    }

    private void StopStats()
    {
        _statsClock?.Dispose();
        _statsClock = null;
        _statsLoad?.Cancel();
        _statsLoad?.Dispose();
        _statsLoad = null;
        _contract = null;
        _pendingStats.Clear();
        _runningStats.Clear();
        // Failures belong to the old connection or ticker, so a new one retries every row.
        _errors.Clear();
        foreach (var row in Rows) ApplyStats(row);
        UpdateAverages();
    }

    private void UpdateAverages()
    {
        // Rows sharing a key are counted once, and only stored stats are averaged; failures and
        // unmeasured rows add nothing.
        Averages = CalendarStatsHelpers.GetAverages(Rows.DistinctBy(Key)
            .Select(row => _releaseStats.Get(Chart.Ticker, _event, row.Release)?.Stats)
            .OfType<CalendarEventStatsDto>());
    }

    private void OnStatsClock()
    {
        if (_disposed || _statsLoad == null) return;
        var now = _timeProvider.GetUtcNow();
        foreach (var row in Rows.Where(_shownRows.Contains).ToList()) QueueStats(row, now);
    }

    private async Task<TradingScheduleDto?> GetLookbackHoursAsync(CancellationToken token)
    {
        try
        {
            var contract = await Chart.ResolveContractAsync(Chart.ReferenceTicker, token).ConfigureAwait(false);
            return await _statsManager.GetTradingHoursAsync(contract, token).ConfigureAwait(false);
        }
        catch (Exception ex) when (!token.IsCancellationRequested)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            return null;
        }
    }

    private async Task RunAsync(GetEconomicHistoryRequest request, CancellationToken token)
    {
        try
        {
            await foreach (var step in _manager.GetHistoryAsync(request, token).ConfigureAwait(false))
                Dispatcher.UIThread.Post(() => Apply(step, token));
        }
        catch (OperationCanceledException ex) when (token.IsCancellationRequested)
        {
            _logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            _logger.LogCaught(ex, LogLevel.Warning);
            var message = ex.ToUserMessage();
            Dispatcher.UIThread.Post(() =>
            {
                // A failure after disposal is not shown.
                if (token.IsCancellationRequested) return;
                IsLoading = false;
                IsFailed = true;
                StatusText = message;
            });
        }
    }

    private void Apply(EconomicHistoryProgressDto step, CancellationToken token)
    {
        // Steps posted before disposal can still run after it, so they are dropped here.
        if (token.IsCancellationRequested) return;
        foreach (var release in step.Releases)
            Rows.Add(new EconomicHistoryRowViewModel(release, Chart.DisplayTime.Zone));
        // The newest release is selected once the first rows come, which shows it on the chart; a
        // user's choice is kept afterwards.
        if (SelectedRow == null && Rows.Count > 0) SelectedRow = Rows[0];
        RowCount = Rows.Count;
        IsFailed = step.Error != null;
        // The empty text waits for the last step, since zero rows before it is not yet an answer.
        IsLoading = !step.IsComplete;
        StatusText = EconomicHistoryHelpers.FormatProgress(step, Rows.Count);
    }

    private sealed record StatsEntry(CalendarEventStatsDto? Stats, string? Error, DateTimeOffset At);
}
