using System;
using System.Collections.Concurrent;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Helpers;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Widgets;
using CYRINO.App.Workspace;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Orders;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Enums;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Requests.Charts;
using CYRINO.Contracts.Requests.Orders;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace CYRINO.App.Widgets.Chart;

/// <summary>
/// ViewModel for a candlestick chart of its own contract.
/// </summary>
public partial class ChartViewModel
{
    /// <summary>
    /// Gets or sets whether the period shows the full window (otherwise zoomed or scrolled partway: a custom view). A menu pick counts as settling for it.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsPeriodCustom), nameof(PeriodLabel), nameof(PeriodToolTip))]
    public partial bool IsPeriodFitted { get; set; } = true;

    /// <summary>
    /// Gets whether the period is customized: zoomed or scrolled partway without settling (picking it again counts).
    /// </summary>
    public bool IsPeriodCustom => FitsPeriod && !IsPeriodFitted;

    /// <summary>
    /// Gets the period button text: "Custom" for a customized view, else the selected period.
    /// </summary>
    public string PeriodLabel => IsPeriodCustom ? "Custom" : SupportsPeriods ? SelectedPeriod.ToString() : ChartPeriodHelpers.GetDisplayName(ChartPeriod.Auto);

    /// <summary>
    /// Gets the period button's tooltip.
    /// </summary>
    public string PeriodToolTip => IsPeriodCustom
        ? $"Zoomed or scrolled away from {SelectedPeriod}. Click to pick a period (picking {SelectedPeriod} again shows it whole)"
        : SupportsPeriods ? "Click to change the period" : $"{SelectedTimeframe} bars load the latest hours only (Auto); scroll left for older ones. {SelectedPeriod} applies again on 1m and longer";

    /// <summary>
    /// Raised to snap all charts back to their initial view (covered range, no uneven bars).
    /// </summary>
    public event Action? ViewResetRequested;

    /// <summary>
    /// Gets or sets whether candles are drawn for the regular session only (otherwise pre- and post-market too, shown hollow on a lighter background).
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(TradingHoursLabel), nameof(TradingHoursToolTip))]
    private bool _useRegularTradingHours;

    /// <summary>
    /// Gets whether sessions are switchable: intraday and the connection supports regular hours.
    /// </summary>
    public bool HasTradingHoursToggle => ChartTimeframeHelpers.IsIntraday(SelectedTimeframe.Value) && Supports(BrokerCapabilities.RegularTradingHours);

    private bool UsesRegularHours => UseRegularTradingHours && Supports(BrokerCapabilities.RegularTradingHours); // What changing the setting means for the loaded bars at hand

    protected override void OnCapabilitiesChanged() => OnPropertyChanged(nameof(HasTradingHoursToggle));

    /// <summary>
    /// Gets the session toggle button text.
    /// </summary>
    public string TradingHoursLabel => UseRegularTradingHours ? "RTH" : "ETH";

    /// <summary>
    /// Gets the session toggle button's tooltip.
    /// </summary>
    public string TradingHoursToolTip => UseRegularTradingHours
        ? "Regular hours only. Click to show pre- and post-market bars"
        : "Pre- and post-market bars shown (hollow, on a lighter background). Click for regular hours only";

    /// <summary>
    /// Toggles candles between the regular session and regular plus pre- and post-market.
    /// </summary>
    [RelayCommand]
    public void ToggleTradingHours() => UseRegularTradingHours = !UseRegularTradingHours;

    /// <summary>
    /// The contract's regular session.
    /// </summary>
    [ObservableProperty]
    public partial TradingScheduleDto? RegularHours { get; set; }

    /// <summary>
    /// Gets the series loaded from the backend (backdrop to the drawing tools).
    /// </summary>
    [ObservableProperty]
    private IReadOnlyList<BarDto>? _bars = [];
    [ObservableProperty]
    private bool _isIntraday;

    // Home view: the right gap (0 recomputes once bars are present)
    [ObservableProperty]
    private double _rightMargin;
    [ObservableProperty]
    private IReadOnlyList<ExecutionDto>? _fills;

    // Open trades on the contract and its closed/reversed trips
    [ObservableProperty]
    private IReadOnlyList<TradeLegDto>? _tradeLegs;
    [ObservableProperty]
    private double? _breakEvenPrice;

    /// <summary>
    /// Gets the chart tab's title.
    /// </summary>
    [ObservableProperty]
    private string? _title;

    /// <summary>
    /// Gets or sets the chart tab's status text ("Loading…", a failure message, or similar).
    /// </summary>
    [ObservableProperty]
    private string? _statusText;

    /// <summary>
    /// Gets or sets whether a load to the backend is pending (bars not available yet).
    /// </summary>
    [ObservableProperty]
    private bool _isLoading;

    /// <summary>
    /// Sets the timeframe quietly (no reload): settings apply through the session's loads, and restores need no double load.
    /// </summary>
    /// <param name="timeframe">The timeframe to use.</param>
    public void SetTimeframe(ChartTimeframe timeframe)
    {
        // An unchanged timeframe is left alone. An unknown one keeps the current selection.
        if (timeframe != SelectedTimeframe.Value)
        {
            SelectedTimeframe = Timeframes.FirstOrDefault(x => x.Value == timeframe) ?? SelectedTimeframe;
        }
    }

    /// <summary>
    /// Sets the period quietly (no reload). Re-picking the same period resets the view.
    /// </summary>
    /// <param name="period">The period to use.</param>
    public void SetPeriod(ChartPeriod period)
    {
        if (period != SelectedPeriod.Value)
        {
            SelectedPeriod = Periods.FirstOrDefault(x => x.Value == period) ?? SelectedPeriod;
        }
        else if (!_applyingTemplate)
        {
            ResetView();
        }
    }

    /// <summary>
    /// Re-applies a calendar period's window after a zone change, reloading when the loaded bars can't serve it.
    /// </summary>
    private void OnZoneChanged()
    {
        // Only calendar periods depend on the zone. When the loaded bars can serve the new window,
        // no reload is needed.
        if (ChartPeriodHelpers.IsCalendar(EffectivePeriod) && !ApplyPeriodToLoadedBars())
        {
            Reload();
        }
    }

    /// <summary>
    /// Applies the selected period's window to the loaded bars (no load). Returns false when a load is due (still loading, no bars, hours missing, or the window starts before the loaded bars while older ones exist).
    /// </summary>
    private bool ApplyPeriodToLoadedBars()
    {
        // Loading or switch still pending, or no span could be bounded
        if (IsLoading || _loaded == null || Bars.Count == 0 || NeedsPeriodHours())
        {
            return false;
        }

        var now = _timeProvider.GetUtcNow();
        var range = ChartPeriodHelpers.GetRange(SelectedPeriod.Value, SelectedTimeframe.Value, now, DisplayTime.Zone);
        ChartWindowDto? window = GetPeriodWindow(now);
        DateTimeOffset home;

        // The window needs older loaded bars and older ones exist
        if (window?.Start is { } start)
        {
            home = start;

            // The bars are scanned for the window's start. Index 0 means the start lies at or
            // before the first loaded bar. Unless the history is known to be exhausted, older bars
            // may be missing, so a load is due instead.
            if (!_olderExhausted && ChartPeriodHelpers.GetFirstIndex(Bars, home, SelectedTimeframe.Value, DisplayTime.Zone) == 0)
            {
                return false;
            }
        }

        SetPeriodWindow(window);
        // This keeps the fetch time, staleness and error of the current load, but records the new
        // window start and limit. It always builds a new object rather than changing the loaded
        // one.
        _loaded = new ChartBarsDto { FetchedAt = _loaded.FetchedAt, IsStale = _loaded.IsStale, Error = _loaded.Error, From = window?.Start, LimitedTo = range.LimitedTo };
        SetLoadedStatus();
        return true;
    }

    /// <summary>
    /// Gets the selected period's window for the given instant (with the session hours when loaded for the instrument).
    /// </summary>
    private ChartWindowDto? GetPeriodWindow(DateTimeOffset now)
    {
        // Item2 is the schedule. Null hours build the window without session gaps.
        return ChartPeriodHelpers.GetWindow(SelectedPeriod.Value, SelectedTimeframe.Value, now, DisplayTime.Zone, GetPeriodHours()?.Item2);
    }

    /// <summary>
    /// Sets the active period's fixed span: its start, its slots and its end (all cleared for no window).
    /// </summary>
    private void SetPeriodWindow(ChartWindowDto? window)
    {
        PeriodStart = window?.Start;
        PeriodSlotTimes = window?.SlotTimes; _periodEnd = window?.End;
    }

    /// <summary>
    /// Gets the session hours to build the active period's window from (the regular or the extended ones), or null: only for the loaded instrument.
    /// </summary>
    private (string, TradingScheduleDto)? GetPeriodHours()
    {
        // Hours are only used when they were loaded for the current instrument. Hours left over
        // from a previous contract give null, so the window is not built from another instrument's
        // sessions.
        return (UsesRegularHours ? _regularHours : _tradingHours) is { } hours && _contract != null && hours.Item1 == _contract.GetInstrumentId() ? hours : null;
    }

    /// <summary>
    /// Gets whether the active period needs the instrument's session hours before its window (a not yet loaded one).
    /// </summary>
    private bool NeedsPeriodHours()
    {
        // Only calendar periods on intraday timeframes need session hours to shape their window.
        // Without a contract, nothing is waited for.
        return ChartPeriodHelpers.IsCalendar(EffectivePeriod) && ChartTimeframeHelpers.IsIntraday(SelectedTimeframe.Value) && _contract != null && GetPeriodHours() == null;
    }

    /// <summary>
    /// Loads the instrument's trading hours and keeps them with the instrument they were loaded for.
    /// </summary>
    private async Task LoadPeriodHoursAsync(ContractDto contract, bool regularOnly, CancellationToken cancellationToken)
    {
        try
        {
            TradingScheduleDto schedule = await _chartManager.GetTradingHoursAsync(contract, regularOnly, cancellationToken);

            // Hours are stored by session kind and tagged with the instrument id, so
            // GetPeriodHours can reject stale ones.
            if (regularOnly)
            {
                _regularHours = (contract.GetInstrumentId(), schedule);
            }
            else
            {
                _tradingHours = (contract.GetInstrumentId(), schedule);
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            // A failure only warns. The period then falls back to showing bars up to the latest,
            // without the session's empty slots.
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{contract.GetDisplayName()}: trading hours unavailable, the period shows its bars to the latest without the session's empty slots ({ex.ToUserMessage()})", ex);
        }
    }

    /// <summary>
    /// Clears the saved scroll and zooms and snaps back to the initial view.
    /// </summary>
    private void ResetView()
    {
        // Setting fitted first means the label and tooltip no longer read "Custom" when the
        // listeners snap back.
        IsPeriodFitted = true;
        ViewResetRequested?.Invoke();
    }

    protected override void OnConnected(CancellationToken session)
    {
        // Connecting only marks a load as due. The reload itself happens once the streams start.
        _loadPending = true;
        _session = session;
    }

    protected override void OnDisconnected()
    {
        // Cancelling leaves _load in place. Reload disposes it and clears it later.
        _load?.Cancel();
        // Positions from the lost session are dropped, so the break-even line is cleared instead
        // of showing stale data.
        _positions.Clear();
        UpdateBreakEven();
    }

    protected override void OnStreamsStarted(CancellationToken streams)
    {
        // Order lines follow the account's order changes
        _ordersWatch ??= _openOrders.Watch();
        StreamPositionsAsync(streams);

        // A failed load just left the canvas empty: the reconnect brings bars after a long enough gap; a load already running covers the gap
        if (_loadPending || (!IsLoading && (_loaded == null || NeedsReloadToCatchUp())))
        {
            Reload();
        }
        else if (!IsLoading)
        {
            StartLive(true);
        }

        UpdateQuickTrade();
    }

    protected override void OnStreamsStopped()
    {
        StopLive();
        _ordersWatch?.Dispose();
        _ordersWatch = null;
        UpdateQuickTrade();
    }

    protected override void OnShownChanged()
    {
        if (!IsShown)
        {
            StopEconomicEventsLoad();
            return;
        }

        // Not connected: a pending load still runs on becoming visible
        if (!IsConnected)
        {
            LoadIfPending();
        }

        UpdateOrderLines();
        UpdateEconomicEvents();
        UpdatePreviousClose();
    }

    /// <summary>
    /// Gets whether a load can run now (the workspace started and the widget shows).
    /// </summary>
    private bool CanLoad => _started && IsShown;

    /// <summary>
    /// Loads the bars once the workspace started and while this widget shows (the tab's first draw, or its visibility coming back while loading was pending).
    /// </summary>
    private void LoadIfPending()
    {
        if (_loadPending && CanLoad)
        {
            Reload();
        }
    }

    /// <summary>
    /// Gets whether the loaded bars lag the clock too far to plug live bars in without a reload (always for loaded non-intraday bars, never without bars).
    /// </summary>
    private bool NeedsReloadToCatchUp()
    {
        if (Bars.Count == 0)
        {
            return false;
        }

        if (ChartTimeframeHelpers.IsIntraday(SelectedTimeframe.Value))
        {
            // An intraday series can be extended live only when its last bar is within one bar
            // duration of now. For example, on 5m bars, a last bar 7 minutes old needs a reload.
            return _timeProvider.GetUtcNow() - Bars[^1].Time > ChartTimeframeHelpers.GetDurationSpan(SelectedTimeframe.Value);
        }

        // Non-intraday bars always reload to catch up.
        return true;
    }

    /// <summary>
    /// Reloads the bars of the chart contract and the timeframe on the backend (resetting any chart drawings to the loaded data). Doubles as the toolbar's reload action.
    /// </summary>
    [RelayCommand]
    public void Reload()
    {
        LoadTrades();
        LoadAlerts();
        ResetOrderLines();
        UpdateQuickTrade();
        IsConfirmingRemoveAllDrawings = false;
        LoadDrawings();
        RefreshTools();
        UpdateBreakEven();
        // Live updates, the footprint and any running load stop before the state resets, so
        // nothing from the old load writes into the new one.
        StopLive();
        StopFootprint();
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
        _loaded = null;
        // Paging state is reset, so the new series can page older bars again from scratch.
        _olderLoading = false;
        _olderExhausted = false;
        _olderRetryAt = null;

        // While hidden or not started, the load stays pending. Only the title is set, so the tab
        // still shows the contract.
        if (!CanLoad)
        {
            // Late restore, or hidden behind another tab: the load waits until the widget shows
            _loadPending = true;
            Title = _contract?.GetDisplayName() ?? "Chart";
            return;
        }

        _loadPending = false;
        _load = new CancellationTokenSource();
        LoadAsync(_load.Token);
    }

    /// <summary>
    /// Loads the history before the loaded bars (one page, when scrolled to the left edge).
    /// </summary>
    public void LoadOlderBars()
    {
        // Only one page loads at a time. A page is only requested on top of a finished main load
        // with a live token, so it is cancelled together with that load.
        if (_olderLoading || _olderExhausted || IsLoading || !IsConnected || !CanLoad || _loaded is not { } || _contract is not { } contract || _load is not { } load || Bars.Count == 0)
        {
            return;
        }

        // Keeps the series capped
        if (Bars.Count >= 50000)
        {
            _olderExhausted = true;
            return;
        }

        // After a failed try: the left edge overhangs every frame, the retry waits out a cooldown
        if (_olderRetryAt is { } retry && _timeProvider.GetUtcNow() < retry)
        {
            return;
        }

        LoadOlderAsync(contract, load.Token);
    }

    /// <summary>
    /// Loads the page before the first loaded bar and puts it in front; a page that brings nothing older ends the history. A failure sets a cooldown before the next try.
    /// </summary>
    private async Task LoadOlderAsync(ContractDto contract, CancellationToken cancellationToken)
    {
        _olderLoading = true;
        var before = Bars[0].Time;

        try
        {
            IReadOnlyList<BarDto> older = await _chartManager.GetOlderBarsAsync(new GetOlderBarsRequest { Contract = contract, Timeframe = SelectedTimeframe.Value, UseRegularTradingHours = UsesRegularHours, Before = before }, cancellationToken);
            // This discards a result that arrives after a Reload cancelled the token, so stale
            // bars are never prepended to a newer series.
            cancellationToken.ThrowIfCancellationRequested();
            _olderRetryAt = null;

            if (_live != null)
            {
                _live.Prepend(older);
            }
            else
            {
                Bars = BarHelpers.Prepend(older, Bars);
            }

            // Nothing older came back: the history is exhausted
            if (Bars.Count == 0 || Bars[0].Time >= before)
            {
                _olderExhausted = true;
            }
        }
        catch (OperationCanceledException ex)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex) when (cancellationToken.IsCancellationRequested)
        {
            Logger.LogCancelled(ex);
        }
        catch (Exception ex)
        {
            // The left edge stays overhanging on every frame, so retries are held back until this
            // instant. LoadOlderBars checks it.
            _olderRetryAt = _timeProvider.GetUtcNow() + ChartConstants.OlderBarsRetryDelay;
            _messageLogManager.Add(MessageSeverity.Warning, "Chart", $"{contract.GetDisplayName()}: older bars unavailable ({ex.ToUserMessage()})", ex);
        }
        finally
        {
            // A cancelled load comes from Reload, which resets _olderLoading itself. Leaving the
            // flag alone here keeps a late finally from clearing the state of a newer load.
            if (!cancellationToken.IsCancellationRequested)
            {
                _olderLoading = false;
            }
        }
    }

    /// <summary>
    /// Re-reads the trades and redraws the break-even and order lines.
    /// </summary>
    private void OnAccountChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of the selected account affects fills, trades and order lines.
        if (e.PropertyName != nameof(AccountStore.SelectedAccount))
        {
            return;
        }

        LoadTrades();
        UpdateBreakEven();
        UpdateOrderLines();
    }

    /// <summary>
    /// Handles app settings changes on the UI thread: applies the footprint settings and reloads the chart when the live update mode or the redraw interval changed.
    /// </summary>
    private void OnAppSettingsChanged(AppSettingsDto settings)
    {
        UiTelemetry.Post("ui.chart.settings", () =>
        {
            // The post can run after disposal, so it does nothing then.
            if (_disposed)
            {
                return;
            }

            ApplyFootprintSettings(settings.ChartFootprintImbalancePercent);
            ChartLiveUpdateMode mode = ChartLiveUpdateHelpers.GetMode(settings, _contract?.GetInstrumentId());

            // Cadence changes (per timeframe ones included) behind another tab re-apply when this shows again
            if (mode != _liveMode || ChartLiveUpdateHelpers.GetRedrawInterval(mode, settings.ChartRedrawIntervalMs) != _redrawInterval)
            {
                Reload();
            }
        });
    }

    /// <summary>
    /// Picks up the fill and trade changes right away, at most once per queued update.
    /// </summary>
    private void OnFillsChanged()
    {
        // The first caller flips the flag from 0 to 1 and posts. Later calls before the post runs
        // see 1 and skip, so a burst of fill changes reloads trades once.
        if (Interlocked.Exchange(ref _tradesQueued, 1) == 0)
        {
            UiTelemetry.Post("ui.chart.trades", () =>
            {
                // The flag is cleared before loading, so a change that arrives during LoadTrades
                // queues another pass instead of being lost.
                Interlocked.Exchange(ref _tradesQueued, 0);
                LoadTrades();
            });
        }
    }

    /// <summary>
    /// Loads the account's fills and the contract's trades.
    /// </summary>
    private void LoadTrades()
    {
        // Without a contract, the lists are empty rather than null, so the chart clears its
        // markers.
        if (_contract is not { } contract)
        {
            Fills = [];
            TradeLegs = [];
            return;
        }

        ContractTradesDto trades = _tradeJournalManager.GetContractTrades(contract.GetInstrumentId(), _accountStore.SelectedAccount);

        Fills = trades.Fills;
        TradeLegs = trades.Legs;
    }
}
