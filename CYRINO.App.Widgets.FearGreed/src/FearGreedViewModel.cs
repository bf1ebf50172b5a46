/*
 * Shows a Fear & Greed gauge from one of two sources: CNN's published reading, or a score worked
 * out locally from IB daily bars plus live last prices. UpdateRun decides whether a run should
 * exist. A CNN run lasts while the widget is shown, and an IB run lasts while streams are up.
 * StartRun and StopRun own the cancellation tokens, the recompute timer and the background price
 * task. In the IB path, the price task fills _lastPrices and raises _pricesChanged, and the
 * UI-thread timer then calls Recompute, which merges those prices with the loaded history.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.FearGreed;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Dtos.Widgets;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Interfaces.IManagers;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;

namespace CYRINO.App.Widgets.FearGreed;

public partial class FearGreedViewModel : ConnectedViewModelBase, IWidgetState, IWidgetSources, IWidgetRequirements
{
    public FearGreedViewModel(
        IFearGreedManager fearGreedManager,
        IConnectionManager connectionManager,
        DisplayTimeStore displayTime,
        ILogger<FearGreedViewModel> logger)
        : base(connectionManager, logger)
    {
        _fearGreedManager = fearGreedManager;
        _displayTime = displayTime;

        Source = FearGreedHelpers.GetDefaultSource(connectionManager.Capabilities);
        Components = CreateRows(Source);

        // The timer runs only during an IB run, because StartRun starts it only for the broker
        // source; a tick recomputes only when the price task has flagged new prices.
        _recomputeTimer = new DispatcherTimer(
            FearGreedConstants.RecomputeInterval,
            DispatcherPriority.Background,
            (_, _) => OnRecomputeTick());

        StatusText = GetIdleStatus();

        // Deferred, so the connection store has settled before deciding whether
        // to start.
        Dispatcher.UIThread.Post(UpdateRun);
    }

    private readonly IFearGreedManager _fearGreedManager;
    private readonly DisplayTimeStore _displayTime;
    private readonly DispatcherTimer _recomputeTimer;
    /// <summary>
    /// The background price task writes this and Recompute reads it on the UI thread, hence the
    /// concurrent dictionary; it is keyed by symbol and cleared on every source change.
    /// </summary>
    private readonly ConcurrentDictionary<string, double> _lastPrices = new();
    /// <summary>
    /// This is the parent token of CNN runs, so those runs outlive stream stops and end only on
    /// Dispose or StopRun.
    /// </summary>
    private readonly CancellationTokenSource _lifetime = new();

    private FearGreedHistoryDto? _history;
    private CancellationTokenSource? _run;
    /// <summary>
    /// This is the source the current run belongs to, or null when no run exists; UpdateRun
    /// compares its wanted source against it so that an unchanged state never restarts a run.
    /// </summary>
    private FearGreedSource? _runSource;
    private CancellationTokenSource? _prices;
    /// <summary>
    /// The value is 0 or 1: the price task sets it to 1 and OnRecomputeTick swaps it back to 0,
    /// both through Interlocked.
    /// </summary>
    private int _pricesChanged;
    private bool _disposed;

    #region Public properties

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsCnn), nameof(GaugeToolTip), nameof(RefreshToolTip), nameof(UpdatedToolTip))]
    public partial FearGreedSource Source { get; private set; }

    public bool IsCnn => Source == FearGreedSource.Cnn;

    public string GaugeToolTip => IsCnn
        ? "0 is extreme fear, 100 extreme greed: CNN's Fear & Greed Index, as CNN publishes it (the average of its seven components below)."
        : "0 is extreme fear, 100 extreme greed: the average of the components below, each ranked against its own last year of daily values. Computed from IB data only.";

    public string RefreshToolTip => IsCnn
        ? "Ask CNN again now"
        : "Load the daily bars again now";

    public string UpdatedToolTip => IsCnn
        ? "When CNN made the reading, and when the widget last asked CNN for it."
        : "When the reading was last worked out, how many instruments have a live last price (the rest use their daily close), and when the daily bars were loaded.";

    [ObservableProperty]
    public partial IReadOnlyList<FearGreedComponentRow> Components { get; private set; }

    [ObservableProperty]
    public partial FearGreedDto? Reading { get; private set; }

    [ObservableProperty]
    public partial double? Score { get; private set; }

    [ObservableProperty]
    public partial string? StatusText { get; private set; }

    [ObservableProperty]
    public partial string? UpdatedText { get; private set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasPreviousText))]
    public partial string? PreviousText { get; private set; }

    public bool HasPreviousText => !string.IsNullOrEmpty(PreviousText);

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RefreshCommand))]
    public partial bool IsLoading { get; private set; }

    #endregion Public properties

    #region IWidgetState

    public void LoadState(WidgetPlacementDto placement)
    {
        SetSource(FearGreedHelpers.LoadSource(placement.Sources, Capabilities));
    }

    public void SaveState(WidgetPlacementDto placement)
    {
        placement.Sources = [FearGreedHelpers.GetSourceId(Source)];
    }

    #endregion IWidgetState

    #region IWidgetSources

    public IReadOnlyList<WidgetSourceDto> Sources =>
        FearGreedHelpers.GetSources(ActiveBroker, IsConnected, Capabilities);

    public IReadOnlyCollection<string> SelectedSources => [FearGreedHelpers.GetSourceId(Source)];

    public event Action? SourcesChanged;

    /// <summary>
    /// Only a selection switches the source. A deselect, or an id FromSourceId does not recognise,
    /// changes nothing, so exactly one source stays selected.
    /// </summary>
    public void SetSourceSelected(string id, bool selected)
    {
        if (selected && FearGreedHelpers.FromSourceId(id) is { } source)
        {
            SetSource(source);
        }
    }

    #endregion IWidgetSources

    #region IWidgetRequirements

    public BrokerCapabilities RequiredCapabilities => FearGreedHelpers.GetRequiredCapabilities(Source);

    public event Action? RequirementsChanged;

    #endregion IWidgetRequirements

    #region Public methods

    /// <summary>
    /// Refresh needs an existing run to restart, and is blocked while a load is in flight.
    /// </summary>
    private bool CanRefresh() => _run != null && !IsLoading;

    [RelayCommand(CanExecute = nameof(CanRefresh))]
    private void Refresh()
    {
        // Refresh restarts the run for the same source, which begins a fresh load instead of
        // waiting for the next periodic interval.
        if (_runSource is not { } source)
        {
            return;
        }

        StopRun();
        StartRun(source);
    }

    #endregion Public methods

    #region Protected methods

    protected override void OnStreamsStarted(CancellationToken streams)
    {
        UpdateRun();
    }

    protected override void OnStreamsStopped()
    {
        UpdateRun();
    }

    protected override void OnShownChanged()
    {
        UpdateRun();
    }

    protected override void OnConnected(CancellationToken session)
    {
        SourcesChanged?.Invoke();
    }

    protected override void OnDisconnected()
    {
        SourcesChanged?.Invoke();

        // CNN does not depend on the connection, so only the IB status changes; an existing IB
        // reading stays on screen, labelled as the last one.
        if (!IsCnn)
        {
            StatusText = Reading is not null
                ? "Not connected: the last reading."
                : GetIdleStatus();
        }
    }

    protected override void OnCapabilitiesChanged()
    {
        SourcesChanged?.Invoke();
    }

    #endregion Protected methods

    public override void Dispose()
    {
        // The flag is set first so that any later UpdateRun, such as the one posted from the
        // constructor, resolves to no run.
        _disposed = true;
        StopRun();
        _lifetime.Cancel();
        _lifetime.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Order matters here. The run is stopped before the state is cleared, so an in-flight load
    /// sees its token cancelled and returns without writing stale data over the reset fields. Rows
    /// are rebuilt for the new source's components, listeners are told that sources and
    /// requirements changed, and only then does UpdateRun start a run if the new source's condition
    /// holds.
    /// </summary>
    private void SetSource(FearGreedSource source)
    {
        if (source == Source)
        {
            return;
        }

        Logger.LogInformation("Fear & Greed source: {Source}", source);

        StopRun();

        Source = source;
        _history = null;
        _lastPrices.Clear();

        Reading = null;
        Score = null;
        UpdatedText = null;
        PreviousText = null;
        ErrorMessage = null;

        Components = CreateRows(source);
        StatusText = GetIdleStatus();

        SourcesChanged?.Invoke();
        RequirementsChanged?.Invoke();

        UpdateRun();
    }

    private static IReadOnlyList<FearGreedComponentRow> CreateRows(FearGreedSource source)
    {
        var rows = new List<FearGreedComponentRow>();
        rows.AddRange(FearGreedHelpers.GetComponents(source).Select(x => new FearGreedComponentRow(x, source)));
        return rows;
    }

    private string GetIdleStatus() => IsCnn
        ? "Loads while shown."
        : "Loads when connected.";

    #region Run

    private void UpdateRun()
    {
        // IB runs while connected and streaming; CNN runs while shown, whether
        // or not the platform is connected.
        FearGreedSource? source = _disposed
            ? null
            : IsCnn
                ? (IsShown ? FearGreedSource.Cnn : null)
                : (IsStreaming ? FearGreedSource.Broker : null);

        if (source == _runSource)
        {
            return;
        }

        StopRun();

        if (source is { } value)
        {
            StartRun(value);
        }
    }

    private void StartRun(FearGreedSource source)
    {
        // StopRun is called again because Refresh calls StartRun directly.
        StopRun();

        // The broker run is linked to StreamsToken, so a stream stop cancels it even before
        // OnStreamsStopped reaches UpdateRun.
        _run = CancellationTokenSource.CreateLinkedTokenSource(
            source == FearGreedSource.Cnn ? _lifetime.Token : StreamsToken);

        _runSource = source;

        if (source == FearGreedSource.Cnn)
        {
            RunPeriodicAsync(LoadCnnAsync, FearGreedConstants.CnnRefreshInterval, _run.Token);
        }
        else
        {
            _recomputeTimer.Start();

            RunPeriodicAsync(LoadAsync, FearGreedConstants.HistoryRefreshInterval, _run.Token);
        }

        RefreshCommand.NotifyCanExecuteChanged();
    }

    private void StopRun()
    {
        _recomputeTimer.Stop();

        StopPrices();

        _run?.Cancel();
        _run?.Dispose();
        _run = null;
        _runSource = null;

        // Cancelled loads skip resetting IsLoading in their finally block, so it is cleared here
        // instead.
        IsLoading = false;
        RefreshCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// This is one periodic CNN load. The loading status shows only while nothing is displayed yet.
    /// After the await, a cancelled run returns without showing anything, so a superseded request
    /// cannot overwrite a newer state. On failure the status is cleared and the exception goes on
    /// to the caller.
    /// </summary>
    private async Task LoadCnnAsync(CancellationToken run)
    {
        IsLoading = true;

        if (Reading is null)
        {
            StatusText = "Loading CNN's reading…";
        }

        try
        {
            var reading = await _fearGreedManager.LoadCnnAsync(run);

            if (run.IsCancellationRequested)
            {
                return;
            }

            ShowCnn(reading);
        }
        catch when (!run.IsCancellationRequested)
        {
            StatusText = null;
            throw;
        }
        finally
        {
            // When the run was cancelled, StopRun has already reset IsLoading and a newer run may
            // now own it, so it is left alone.
            if (!run.IsCancellationRequested)
            {
                IsLoading = false;
            }
        }
    }

    /// <summary>
    /// Each row is matched to its component in the reading; a row with no match keeps whatever it
    /// showed before.
    /// </summary>
    private void ShowCnn(FearGreedDto reading)
    {
        Reading = reading;
        Score = reading.Score;

        foreach (var row in Components)
        {
            var component = reading.Components.FirstOrDefault(x => x.Component == row.Component);

            if (component != null)
            {
                row.Show(component);
            }
        }

        PreviousText = FearGreedHelpers.FormatPrevious(reading);
        UpdatedText = $"CNN {_displayTime.FormatDayTime(reading.At, "HH:mm", "d MMM HH:mm")} · checked {_displayTime.Format(_displayTime.Now, "HH:mm:ss")}";
        StatusText = reading.Score == null ? "CNN sent no score." : null;
    }

    private async Task LoadAsync(CancellationToken run)
    {
        IsLoading = true;

        if (Reading is null)
        {
            StatusText = "Loading daily bars…";
        }

        try
        {
            var history = await _fearGreedManager.LoadHistoryAsync(run);

            if (run.IsCancellationRequested)
            {
                return;
            }

            // The same instruments came back, so the price stream stays.
            bool sameInstruments = _prices is not null
                && _history is not null
                && _history.Series.Keys.Order().SequenceEqual(history.Series.Keys.Order());

            _history = history;

            Recompute();

            if (!sameInstruments)
            {
                StartPrices(history, run);
            }
        }
        catch when (Reading is null && !run.IsCancellationRequested)
        {
            // Nothing to show.
            StatusText = null;
            throw;
        }
        finally
        {
            if (!run.IsCancellationRequested)
            {
                IsLoading = false;
            }
        }
    }

    #endregion Run

    #region Prices

    /// <summary>
    /// The stream runs off the UI thread and never touches bound properties; it only records prices
    /// and raises the flag. Its token is linked to the run, so StopRun or a stream stop ends it.
    /// Cancellation and other errors are logged and end the stream.
    /// </summary>
    private void StartPrices(FearGreedHistoryDto history, CancellationToken run)
    {
        StopPrices();

        _prices = CancellationTokenSource.CreateLinkedTokenSource(run);
        var token = _prices.Token;

        _ = Task.Run(async () =>
        {
            try
            {
                await foreach (var price in _fearGreedManager.WatchPricesAsync(history, token).ConfigureAwait(false))
                {
                    _lastPrices[price.Symbol] = price.Last;
                    Interlocked.Exchange(ref _pricesChanged, 1);
                }
            }
            catch (OperationCanceledException ex)
            {
                Logger.LogCancelled(ex, nameof(StartPrices));
            }
            catch (Exception ex)
            {
                Logger.LogCaught(ex, LogLevel.Warning, nameof(StartPrices));
            }
        });
    }

    private void StopPrices()
    {
        _prices?.Cancel();
        _prices?.Dispose();
        _prices = null;
    }

    #endregion Prices

    #region Compute

    private void OnRecomputeTick()
    {
        // The swap reads the old value and resets it in one step, so many price updates between
        // two ticks still cause only one Recompute.
        if (Interlocked.Exchange(ref _pricesChanged, 0) == 1)
        {
            Recompute();
        }
    }

    /// <summary>
    /// The reading is worked out from the daily history plus whatever live prices have arrived. It
    /// does nothing for CNN, or before the first history load.
    /// </summary>
    private void Recompute()
    {
        if (_history is not { } history || IsCnn)
        {
            return;
        }

        var reading = _fearGreedManager.Compute(history, _lastPrices);
        Reading = reading;
        Score = reading.Score;

        foreach (var row in Components)
        {
            var component = reading.Components.FirstOrDefault(x => x.Component == row.Component);

            if (component != null)
            {
                row.Show(component);
            }
        }

        // Example: with 8 series and live prices for 5 of their symbols, the text reads "live
        // 5/8"; the other 3 use their daily close.
        int live = history.Series.Keys.Count(_lastPrices.ContainsKey);
        var series = history.Series.Values.ToList();
        // The bars time is the earliest FetchedAt among the series; with no series, it falls back
        // to the reading's own time.
        var oldest = series.Count > 0 ? series.Min(x => x.FetchedAt) : reading.At;

        UpdatedText = $"Updated {_displayTime.Format(reading.At, "HH:mm:ss")} · live {live}/{history.Series.Count} · bars {_displayTime.Format(oldest, "HH:mm")}";
        // Stale cached bars take priority over a missing score when choosing the status.
        StatusText = series.Any(x => x.IsStale)
            ? "IB unreachable: some daily bars are from the cache."
            : reading.Score == null
                ? "No component has enough data for a score."
                : null;
    }

    #endregion Compute
}
