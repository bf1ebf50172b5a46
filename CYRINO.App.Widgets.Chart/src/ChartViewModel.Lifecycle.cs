/*
 * Sets up a chart widget, switches the contract it shows, saves and restores its settings, and
 * tears it down. The constructor stores the managers and stores, subscribes to their change
 * events, and creates two debounce timers: one for indicator computation and one for saving a
 * followed template. It then picks the starting timeframe and period from the saved layout,
 * applies the default template if there is one, and reloads for the contract held by the widget's
 * link group. Contract changes go through ShowContract, which reloads and publishes to the group,
 * or OnContractReceived, which reloads without publishing. LoadState and SaveState map placement
 * fields to properties, and Dispose removes the handlers added to the managers and stores.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CYRINO.App.Stores;
using CYRINO.App.ViewModels;
using CYRINO.App.Workspace;
using CYRINO.App.Helpers;
using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Dtos.ChartDrawings;
using CYRINO.Contracts.Dtos.ChartTemplates;
using CYRINO.Contracts.Dtos.Indicators;
using CYRINO.Contracts.Dtos.Performance;
using CYRINO.Contracts.Dtos.Settings;
using CYRINO.Contracts.Interfaces.IManagers;
using CYRINO.Contracts.Helpers;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.Executions;
using CYRINO.Contracts.Dtos.Positions;
using CYRINO.Contracts.Dtos.PriceAlerts;
using CYRINO.Contracts.Enums;
using Microsoft.Extensions.Logging;
using CYRINO.Contracts.Dtos.Calendar;

namespace CYRINO.App.Widgets.Chart;

public partial class ChartViewModel : ConnectedViewModelBase, IWidgetState, ILinkable, ITickerTitled, ITickerDropTarget, IWidgetSources {
    public ChartViewModel(IChartManager chartManager, IFootprintManager footprintManager, IContractManager contractManager, IConnectionManager connectionManager, IMessageLogManager messageLogManager, ISettingsManager settingsManager, ITradeJournalManager tradeJournalManager, IPositionManager positionManager, IIndicatorManager indicatorManager, IChartTemplateManager chartTemplateManager, IPriceAlertManager priceAlertManager, IChartDrawingManager chartDrawingManager, IOrderManager orderManager, IEconomicEventManager economicEventManager, ChartDrawingClipboardStore drawingClipboard, ChartEconomicEventStore economicEventStore, OpenOrdersStore openOrdersStore, AccountStore accountStore, LinkGroupStore linkGroupStore, DisplayTimeStore displayTime, OrderTicketNavigator orderTicketNavigator, TimeProvider timeProvider, IMarketDataManager marketDataManager, ILogger<ChartViewModel> logger) : base(connectionManager, logger) {
        DisplayTime = displayTime;
        // The status text is built through a callback that writes StatusText, and it is rebuilt
        // whenever the display time zone changes.
        _status = new ZonedText(x => StatusText = x);
        displayTime.ZoneChanged += _status.Rebuild;
        _chartManager = chartManager;
        _footprintManager = footprintManager;
        _contractManager = contractManager;
        _messageLogManager = messageLogManager;
        _tradeJournalManager = tradeJournalManager;
        _positionManager = positionManager;
        _indicatorManager = indicatorManager;
        _chartTemplateManager = chartTemplateManager;
        _priceAlertManager = priceAlertManager;
        _chartDrawingManager = chartDrawingManager;
        _drawingClipboard = drawingClipboard;
        _orderManager = orderManager;
        _marketDataManager = marketDataManager;
        _economicEventManager = economicEventManager;
        _economicEventStore = economicEventStore;
        economicEventStore.Changed += OnEconomicEventsToggled;
        _openOrders = openOrdersStore;
        _orderTicketNavigator = orderTicketNavigator;
        _settingsManager = settingsManager;
        _timeProvider = timeProvider;
        _accountStore = accountStore;
        // Each timer tick runs the work only after the debounce interval has passed, so bursts of
        // indicator edits or template changes lead to one compute or one save.
        _computeTimer = new DispatcherTimer { Interval = IndicatorConstants.ComputeDebounce };
        _computeTimer.Tick += (_, _) => ComputeIndicators();
        _templateSaveTimer = new DispatcherTimer { Interval = ChartTemplateConstants.FollowSaveDebounce };
        _templateSaveTimer.Tick += (_, _) => SaveFollowedTemplate();
        chartTemplateManager.TemplateSaved += OnTemplateSaved;
        indicatorManager.DefinitionsChanged += OnIndicatorDefinitionsChanged;
        tradeJournalManager.FillsChanged += OnFillsChanged;
        priceAlertManager.AlertsChanged += OnAlertsChanged;
        chartDrawingManager.DrawingsChanged += OnDrawingsChangedElsewhere;
        openOrdersStore.Changed += OnOpenOrdersChanged;
        accountStore.PropertyChanged += OnAccountChanged;
        accountStore.PropertyChanged += OnQuickTradeStateChanged;
        PropertyChanged += OnQuickTradeStateChanged;
        settingsManager.AppSettingsChanged += OnAppSettingsChanged;
        // Footprint imbalance is applied from the current app settings before any load; later
        // changes arrive through OnAppSettingsChanged.
        ApplyFootprintSettings(settingsManager.GetAppSettings().ChartFootprintImbalancePercent);
        // The link reads _contract through a lambda, so it always sees the contract currently
        // shown, not the one present at construction.
        Link = new ContractLink(linkGroupStore, () => _contract);
        Link.ContractReceived += OnContractReceived;
        TickerEditor = new TickerTitleEditor(contractManager, () => IsConnected, OpenTickerAsync, OpenContract);
        displayTime.ZoneChanged += OnZoneChanged;
        var layout = settingsManager.GetLayout();
        Periods = ChartPeriodHelpers.AllPeriods.Select(x => new PeriodOption(x)).ToList();
        // If the saved period is not in the list, the first option is used.
        SelectedPeriod = Periods.FirstOrDefault(x => x.Value == layout.ChartPeriod) ?? Periods[0];
        Timeframes = ChartTimeframeHelpers.All.Select(x => new TimeframeOption(x)).ToList();
        var savedTimeframe = layout.ChartTimeframe;
        // If the saved timeframe is unknown, the code falls back to OneDay, which requires
        // ChartTimeframeHelpers.All to contain OneDay; otherwise First throws.
        SelectedTimeframe = Timeframes.FirstOrDefault(x => x.Value == savedTimeframe) ?? Timeframes.First(x => x.Value == ChartTimeframe.OneDay);
        var def = chartTemplateManager.GetDefault();
        if (def is not null) {
            ApplyTemplateSettings(def.Settings);
            SetAppliedTemplate(def);
        }
        RefreshChartIndicators();
        _contract = linkGroupStore.Get(Link.Group);
        // Reload runs while _started is still false; the posted callback below sets it and then
        // calls LoadIfPending.
        Reload();
        // Posting to the UI thread delays the start until the constructor has returned and the
        // dispatcher runs queued work; if Dispose ran in between, _disposed stops it from
        // starting.
        Dispatcher.UIThread.Post(() => {
            if (_disposed)
                return;
            _started = true;
            LoadIfPending();
        });
    }
    public ContractLink Link {
        get;
    }

    public DisplayTimeStore DisplayTime {
        get;
    }

    public TickerTitleEditor TickerEditor {
        get;
    }

    /// <summary>
    /// On any failure the shown contract stays unchanged, the error is logged as a warning, and a
    /// user-facing message goes into ErrorMessage. Unlike OpenContract, a resolved ticker is not
    /// added to the recent contracts.
    /// </summary>
    public async Task OpenTickerAsync(string ticker) {
        ErrorMessage = null;
        try {
            var contract = await _contractManager.ResolveTickerAsync(ticker);
            ShowContract(contract);
        }
        catch (Exception ex) {
            Logger.LogCaught(ex, LogLevel.Warning, nameof(OpenTickerAsync));
            ErrorMessage = ex.ToUserMessage();
        }
    }

    public void OpenContract(ContractDto contract) {
        _contractManager.AddRecentContract(contract);
        ShowContract(contract);
    }

    /// <summary>
    /// Dropping the instrument already shown only re-publishes it to the link group, with no
    /// reload; a different instrument is shown normally.
    /// </summary>
    public void DropContract(ContractDto contract) {
        ErrorMessage = null;
        _contractManager.AddRecentContract(contract);
        if (contract.HasSameInstrumentId(_contract)) {
            Link.Publish(contract);
            return;
        }
        ShowContract(contract);
    }

    /// <summary>
    /// _contract must be set before Reload so the reload uses the new contract, and Link's getter
    /// then returns it when publishing.
    /// </summary>
    private void ShowContract(ContractDto contract) {
        _contract = contract;
        Reload();
        Link.Publish(contract);
    }

    /// <summary>
    /// A contract from the link group is not published back, and a contract with the same
    /// instrument id is ignored, so group members do not reload each other in a loop.
    /// </summary>
    void OnContractReceived(ContractDto contract) {
        if (contract.HasSameInstrumentId(_contract))
            return;
        _contract = contract;
        Reload();
    }

    /// <summary>
    /// Template following stops first, and LoadTemplateState runs only after every chart property
    /// has been set from the placement.
    /// </summary>
    public void LoadState(WidgetPlacementDto placement) {
        StopFollowingTemplate();
        if (placement.ChartTimeframe is { } timeframe)
            SelectedTimeframe = Timeframes.FirstOrDefault(x => x.Value == timeframe) ?? SelectedTimeframe;
        // A missing period becomes the enum's default value through GetValueOrDefault; if that
        // matches no option, the current selection is kept.
        SelectedPeriod = Periods.FirstOrDefault(x => x.Value == placement.ChartPeriod.GetValueOrDefault()) ?? SelectedPeriod;
        // A missing flag counts as outside hours shown: null becomes true, so
        // UseRegularTradingHours is false.
        UseRegularTradingHours = !(placement.ChartOutsideRegularHours ?? true);
        if (!placement.ChartLinked)
            Link.Group = LinkGroup.None;
        // Negative or missing margins are clamped to 0.
        RightMargin = Math.Max(0, placement.ChartRightMargin ?? 0);
        ShowToolbox = placement.ChartShowToolbox ?? true;
        ShowEconomicEvents = placement.ChartShowEconomicEvents ?? true;
        ShowPreviousClose = placement.ChartShowPreviousClose ?? true;
        FilterBadPrints = placement.ChartFilterBadPrints ?? false;
        IsDrawingMode = placement.ChartDrawingMode ?? false;
        DrawingsLocked = placement.ChartDrawingsLocked ?? false;
        DrawingsHidden = placement.ChartDrawingsHidden ?? false;
        DrawingMagnet = placement.ChartDrawingMagnet ?? false;
        KeepDrawingTool = placement.ChartKeepDrawingTool ?? false;
        LoadQuickTradeState(placement);
        LoadBarStyleSettings(placement);
        BarStyle = placement.ChartBarStyle ?? ChartBarStyle.Candles;
        // Older placements without the migration flag get AddVolume applied to their saved list,
        // or to an empty one. SaveState always writes the flag as true, so the volume is added at
        // most once per placement.
        _indicators = placement.ChartVolumeMigrated ?? false ? [.. placement.ChartIndicators ?? []] : [.. (placement.ChartIndicators ?? []).AddVolume()];
        RefreshChartIndicators();
        ScheduleIndicators();
        LoadTemplateState(placement);
        // The contract is applied last, so the reload it triggers already sees every restored
        // setting; with no saved contract the current one stays.
        if (placement.ChartContract is not null)
            ShowContract(placement.ChartContract);
    }

    /// <summary>
    /// Values equal to their load-time defaults are written as null to keep placements small. For
    /// example, DrawingsLocked false is saved as null and read back as false through the
    /// null-coalescing operator. Flags that default to true, such as ShowToolbox, are always
    /// written.
    /// </summary>
    public void SaveState(WidgetPlacementDto placement) {
        placement.ChartTimeframe = SelectedTimeframe.Value;
        placement.ChartPeriod = SelectedPeriod.Value;
        // This is the inverse of the mapping in LoadState, so a round trip keeps
        // UseRegularTradingHours unchanged.
        placement.ChartOutsideRegularHours = !UseRegularTradingHours;
        placement.ChartLinked = Link.Group != LinkGroup.None;
        placement.ChartContract = _contract;
        placement.ChartRightMargin = RightMargin > 0 ? RightMargin : null;
        placement.ChartIndicators = _indicators.Count > 0 ? [.. _indicators] : null;
        placement.ChartVolumeMigrated = true;
        placement.ChartTemplateId = _templateId;
        placement.ChartFollowTemplate = FollowTemplate;
        placement.ChartShowToolbox = ShowToolbox;
        placement.ChartShowEconomicEvents = ShowEconomicEvents;
        placement.ChartShowPreviousClose = ShowPreviousClose;
        placement.ChartFilterBadPrints = FilterBadPrints ? true : null;
        placement.ChartDrawingMode = IsDrawingMode ? true : null;
        placement.ChartDrawingsLocked = DrawingsLocked ? true : null;
        placement.ChartDrawingsHidden = DrawingsHidden ? true : null;
        placement.ChartDrawingMagnet = DrawingMagnet ? true : null;
        placement.ChartKeepDrawingTool = KeepDrawingTool ? true : null;
        SaveQuickTradeState(placement);
        placement.ChartBarStyle = BarStyle == ChartBarStyle.Candles ? null : BarStyle;
        SaveBarStyleSettings(placement);
    }

    /// <summary>
    /// FlushTemplateSave runs before _disposed is set and before the save timer stops, so a
    /// debounced template save that is still waiting gets written. Pending economic-event and chart
    /// loads are cancelled and their token sources disposed, and base.Dispose runs last.
    /// </summary>
    public override void Dispose() {
        FlushTemplateSave();
        _disposed = true;
        _computeTimer.Stop();
        _templateSaveTimer.Stop();
        _chartTemplateManager.TemplateSaved -= OnTemplateSaved;
        _indicatorManager.DefinitionsChanged -= OnIndicatorDefinitionsChanged;
        _tradeJournalManager.FillsChanged -= OnFillsChanged;
        _priceAlertManager.AlertsChanged -= OnAlertsChanged;
        _chartDrawingManager.DrawingsChanged -= OnDrawingsChangedElsewhere;
        _openOrders.Changed -= OnOpenOrdersChanged;
        _economicEventStore.Changed -= OnEconomicEventsToggled;
        _ordersWatch?.Dispose();
        _ordersWatch = null;
        _accountStore.PropertyChanged -= OnAccountChanged;
        DisposeQuickTrade();
        _settingsManager.AppSettingsChanged -= OnAppSettingsChanged;
        DisplayTime.ZoneChanged -= _status.Rebuild;
        DisplayTime.ZoneChanged -= OnZoneChanged;
        Link.Dispose();
        StopLive();
        StopFootprint();
        _economicLoad?.Cancel();
        _economicLoad?.Dispose();
        _economicLoad = null;
        StopPreviousClose();
        _load?.Cancel();
        _load?.Dispose();
        _load = null;
        base.Dispose();
    }

    public IReadOnlyList<TimeframeOption> Timeframes {
        get;
    }

    /// <summary>
    /// Each listed property reads SelectedTimeframe, directly or through EffectivePeriod, so the
    /// listed properties must be notified whenever it changes.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasTradingHoursToggle), nameof(SupportsPeriods), nameof(FitsPeriod), nameof(IsPeriodCustom), nameof(PeriodLabel), nameof(PeriodToolTip))]
    public partial TimeframeOption SelectedTimeframe {
        get; set;
    }

    public IReadOnlyList<PeriodOption> Periods {
        get;
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FitsPeriod), nameof(IsPeriodCustom), nameof(PeriodLabel), nameof(PeriodToolTip))]
    public partial PeriodOption SelectedPeriod {
        get; set;
    }

    /// <summary>
    /// FitsPeriod is false only when the period worked out for the current timeframe is Auto.
    /// </summary>
    public bool FitsPeriod => EffectivePeriod != ChartPeriod.Auto;

    public bool SupportsPeriods => SelectedTimeframe.Value.SupportsPeriods();

    /// <summary>
    /// The effective period depends on both selections, which is why both SelectedTimeframe and
    /// SelectedPeriod notify FitsPeriod and the period label properties.
    /// </summary>
    ChartPeriod EffectivePeriod => SelectedPeriod.Value.GetEffectivePeriod(SelectedTimeframe.Value);

    [ObservableProperty]
    public partial DateTimeOffset? PeriodStart {
        get; set;
    }

    [ObservableProperty]
    public partial IReadOnlyList<DateTimeOffset> PeriodSlotTimes {
        get; set;
    }
}
